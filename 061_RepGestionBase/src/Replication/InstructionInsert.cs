/*
 * Builds and runs one INSERT from the fields, then records the row's number for RowKey. A given
 * number is kept. Otherwise, when NumeroAuto is set and the table has the number column, a new
 * number is drawn from NewId, stored in the fields and reported in Returns. Each change made to
 * the instruction during Execute is paired with an undo callback, so a rolled-back execution
 * leaves the instruction as it was built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Insertion d'une ligne. When the table has a number column (no_ + table) and no value is
    /// given for it, the row gets a new number, written into the instruction.
    /// </summary>
    [Serializable]
    public class InstructionInsert : InstructionIU
    {
        private string _Key;

        /// <summary>
        /// False: no number is given to the row.
        /// </summary>
        [XmlAttribute("k"), DefaultValue(true)]
        public bool NumeroAuto = true;

        public InstructionInsert()
        {
        }

        public InstructionInsert(string Table, params Field[] Fields)
            : base(Table, Fields)
        {
        }

        public InstructionInsert(string Table, IEnumerable<Field> Fields)
            : base(Table, Fields)
        {
        }

        internal override string RowKey
        {
            get { return _Key; }
        }

        internal override int Execute(OperationExecution Execution)
        {
            var sql = new SqlText();
            var columns = new List<string>();
            var values = new List<string>();
            string keyColumn = ChampInterne();
            Field keyField = null;
            // InsertTable is set while the insert expressions are built, and the finally block
            // clears it even if one of them throws.
            Execution.InsertTable = Table;
            try
            {
                foreach (Field field in Fields)
                {
                    if (string.Equals(field.Champ, keyColumn, StringComparison.OrdinalIgnoreCase))
                    {
                        keyField = field;
                        // An empty, non-magic number field is left out of the column list; a magic
                        // one is still inserted through its expression.
                        if (field.Value == "" && !(field is MagicField))
                            continue;
                    }
                    columns.Add(SqlText.Identifier(field.Champ));
                    values.Add(field.InsertExpression(Execution, sql));
                }
            }
            finally
            {
                Execution.InsertTable = null;
            }
            string key = null;
            // A number field holding 42 keeps 42; without one, or with an empty one, a number is
            // drawn only when NumeroAuto is set and the column exists.
            if (keyField != null && keyField.Value != "")
                key = keyField.Value;
            else if (NumeroAuto && Execution.HasColumn(Table, keyColumn))
            {
                key = Execution.NewId(Table);
                if (keyField == null)
                {
                    // When there is no number field, one is appended so the number travels with
                    // the instruction; the undo removes exactly that field.
                    keyField = new Field(keyColumn, key);
                    Fields.Add(keyField);
                    Field added = keyField;
                    Execution.OnUndo(() => Fields.Remove(added));
                }
                else
                    Execution.SetValue(keyField, key);
                Execution.Returns.AddMagic(0, Table, keyColumn, key);
                columns.Add(SqlText.Identifier(keyColumn));
                values.Add(sql.Value(key));
            }
            // Field.NULL is not kept as a row number, so RowKey is null in that case.
            _Key = key == Field.NULL ? null : key;
            Execution.OnUndo(() => _Key = null);

            sql.Append("INSERT INTO " + SqlText.Identifier(Table));
            // With no columns at all, one row made of column defaults is still inserted.
            if (columns.Count == 0)
                sql.Append(" DEFAULT VALUES");
            else
                sql.Append(" (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", values) + ")");
            return Execution.Execute(sql);
        }

        public override string ToString()
        {
            return "INSERT " + Table;
        }
    }
}
