/*
 * Deletes rows by a list of numbers, by a condition, or by both. Execute splits the numbers into
 * blocks of BlockSize and issues one DELETE per block; each DELETE joins the IN list and the
 * condition with AND, and the counts are added up. With no numbers, a single condition-only DELETE
 * runs, or nothing runs when the condition is blank too.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Suppression des lignes de ces numéros, et de celles qui remplissent la condition s'il y en
    /// a une (with numbers too, only those of them that fulfil it).
    /// </summary>
    [Serializable]
    public class InstructionDeleteMasse : Instruction
    {
        /// <summary>
        /// Nombre de numéros par requête
        /// </summary>
        internal const int BlockSize = 1000;

        private Fields _ConditionFields = new Fields();

        [XmlArray("ns"), XmlArrayItem("n")]
        public List<string> Numeros = new List<string>();

        [XmlElement("w")]
        public string Condition;

        [XmlArray("wf")]
        public Fields ConditionFields
        {
            get { return _ConditionFields; }
            // A null value from the deserializer or a caller becomes an empty set, so Execute
            // never reads null.
            set { _ConditionFields = value ?? new Fields(); }
        }

        public InstructionDeleteMasse()
        {
        }

        public InstructionDeleteMasse(string Table, IEnumerable<string> Numeros)
        {
            this.Table = Table;
            if (Numeros != null)
                this.Numeros.AddRange(Numeros);
        }

        public InstructionDeleteMasse(string Table, IEnumerable<string> Numeros, string Condition, params Field[] ConditionFields)
            : this(Table, Numeros)
        {
            this.Condition = Condition;
            _ConditionFields = new Fields(ConditionFields);
        }

        internal override int Execute(OperationExecution Execution)
        {
            if (Numeros.Count == 0)
            {
                // No numbers and no condition deletes nothing rather than emptying the table.
                if (string.IsNullOrWhiteSpace(Condition))
                    return 0;
                return Delete(Execution, null, 0);
            }
            int rows = 0;
            // For example, 2500 numbers give blocks starting at 0, 1000 and 2000, and the last
            // block holds 500 numbers.
            for (int start = 0; start < Numeros.Count; start += BlockSize)
                rows += Delete(Execution, Numeros, start);
            return rows;
        }

        private int Delete(OperationExecution Execution, List<string> Numbers, int Start)
        {
            var sql = new SqlText();
            var conditions = new List<string>();
            if (Numbers != null)
            {
                var values = new List<string>();
                // Stops at whichever comes first, the end of the list or the end of the block.
                for (int i = Start; i < Numbers.Count && i < Start + BlockSize; i++)
                    values.Add(sql.Value(Numbers[i]));
                conditions.Add(SqlText.Identifier(ChampInterne()) + " IN (" + string.Join(", ", values) + ")");
            }
            // The parentheses keep an OR inside the condition from escaping the AND with the IN
            // list; placeholders take the values of the condition fields.
            if (!string.IsNullOrWhiteSpace(Condition))
                conditions.Add("(" + sql.Format(Condition, ValuesOf(Execution, _ConditionFields)) + ")");
            sql.Append("DELETE FROM " + SqlText.Identifier(Table) + " WHERE " + string.Join(" AND ", conditions));
            return Execution.Execute(sql);
        }

        public override string ToString()
        {
            return "DELETE " + Table + " (" + Numeros.Count + ")";
        }
    }
}
