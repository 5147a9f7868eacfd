/*
 * Turns an insert into an update when a matching row already exists. Execute builds a lookup list,
 * either from Cles or from one default field, probes the table with SELECT … LIMIT 1, and falls
 * back to the base insert when nothing matches or there is nothing to match on. On a match, the
 * row's number is kept in _FoundKey, exposed through RowKey and given to pending magic fields of
 * the number column. The remaining fields are then written by an UPDATE that uses the same lookup
 * condition. Undo callbacks clear _FoundKey, so a rolled-back run keeps no stale number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Insertion, ou mise à jour de la ligne qui existe déjà. The row is looked for by the key
    /// columns given; without them by the number column when its value is given, else by the
    /// first field. A found row keeps its number, which pending magic fields of the number
    /// column take.
    /// </summary>
    [Serializable]
    public class InstInsToUpdate : InstructionInsert
    {
        /// <summary>
        /// Number of the matched row as text; null until a match is found, and reset by undo.
        /// </summary>
        private string _FoundKey;

        /// <summary>
        /// Colonnes qui désignent la ligne ; empty for the default
        /// </summary>
        [XmlArray("keys"), XmlArrayItem("k")]
        public string[] Cles;

        public InstInsToUpdate()
        {
        }

        public InstInsToUpdate(string Table, params Field[] Fields)
            : base(Table, Fields)
        {
        }

        public InstInsToUpdate(string Table, IEnumerable<Field> Fields)
            : base(Table, Fields)
        {
        }

        public InstInsToUpdate(string Table, string[] Cles, params Field[] Fields)
            : base(Table, Fields)
        {
            this.Cles = Cles;
        }

        public InstInsToUpdate(string Table, string[] Cles, IEnumerable<Field> Fields)
            : base(Table, Fields)
        {
            this.Cles = Cles;
        }

        internal override string RowKey
        {
            // A matched row reports its own number; otherwise the number recorded by the base
            // insert is used.
            get { return _FoundKey ?? base.RowKey; }
        }

        private bool IsKey(Field Field, string KeyColumn)
        {
            return string.Equals(Field.Champ, KeyColumn, StringComparison.OrdinalIgnoreCase);
        }

        internal override int Execute(OperationExecution Execution)
        {
            string keyColumn = ChampInterne();
            List<Field> lookup;
            if (Cles != null && Cles.Length > 0)
                lookup = Fields.Where(f => Cles.Any(k => string.Equals(k, f.Champ, StringComparison.OrdinalIgnoreCase))).ToList();
            else
            {
                // By default the number column is used when it carries a value; a given number 42
                // matches the row numbered 42.
                Field key = Fields.FirstOrDefault(f => IsKey(f, keyColumn) && f.Value != "");
                if (key == null)
                    key = Fields.FirstOrDefault(f => !IsKey(f, keyColumn) && !(f is MagicField && ((MagicField)f).IsPending));
                lookup = key == null ? new List<Field>() : new List<Field> { key };
            }
            if (lookup.Count == 0)
                return base.Execute(Execution);

            bool hasKeyColumn = Execution.HasColumn(Table, keyColumn);
            var select = new SqlText();
            string where = Where(Execution, select, lookup);
            // The number is cast to text so the scalar comes back as a string; a table without the
            // number column selects 1 only to test existence.
            select.Append("SELECT " + (hasKeyColumn ? SqlText.Identifier(keyColumn) + "::text" : "1") + " FROM " + SqlText.Identifier(Table) + " WHERE " + where + " LIMIT 1");
            object found = Execution.Scalar(select);
            if (found == null)
                return base.Execute(Execution);

            if (hasKeyColumn)
            {
                // The cast holds because the SELECT returned the number as text.
                _FoundKey = (string)found;
                Execution.OnUndo(() => _FoundKey = null);
                foreach (Field field in Fields)
                {
                    var magic = field as MagicField;
                    // Only pending magic fields of the number column are resolved here: they take
                    // the found number, their magic id is bound to it for later instructions, and
                    // the number is reported in Returns.
                    if (magic != null && magic.IsPending && IsKey(magic, keyColumn))
                    {
                        Execution.SetValue(magic, _FoundKey);
                        Execution.SetMagic(magic.MagicID, _FoundKey);
                        Execution.Returns.AddMagic(magic.MagicID, Table, magic.Champ, _FoundKey);
                    }
                }
            }

            var update = new SqlText();
            var sets = new List<string>();
            foreach (Field field in Fields)
            {
                // Lookup columns already equal the found row and the number must not change, so
                // both are left out of SET.
                if (lookup.Contains(field) || IsKey(field, keyColumn))
                    continue;
                sets.Add(field.SetExpression(Execution, update));
            }
            // If every given field was part of the match, the row counts as one row written
            // without running any SQL.
            if (sets.Count == 0)
                return 1;
            // The condition is built again on the update's SqlText, since the select's text
            // carries its own values.
            string whereUpdate = Where(Execution, update, lookup);
            update.Append("UPDATE " + SqlText.Identifier(Table) + " SET " + string.Join(", ", sets) + " WHERE " + whereUpdate);
            return Execution.Execute(update);
        }

        /// <summary>
        /// Joins one condition per lookup field with AND; a value equal to Field.NULL becomes IS
        /// NULL, because = NULL never matches in SQL.
        /// </summary>
        private static string Where(OperationExecution Execution, SqlText Sql, List<Field> Lookup)
        {
            var conditions = new List<string>();
            foreach (Field field in Lookup)
            {
                string value = Execution.ValueOf(field, false);
                conditions.Add(value == Field.NULL ? SqlText.Identifier(field.Champ) + " IS NULL" : SqlText.Identifier(field.Champ) + " = " + Sql.Value(value));
            }
            return string.Join(" AND ", conditions);
        }

        public override string ToString()
        {
            return "INSERT/UPDATE " + Table;
        }
    }
}
