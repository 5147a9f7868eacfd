/*
 * Deletes the rows matching Condition in one statement. The placeholders are filled by sql.Format
 * with the values of ConditionFields, as resolved by ValuesOf at execution time, and the count of
 * deleted rows is returned. The constructors chain, each adding one setting: table and condition,
 * then condition fields, then ErreurStop.
 */
using System;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Suppression des lignes qui remplissent une condition. In the condition, {0}, {1}... are
    /// the values of the condition fields.
    /// </summary>
    [Serializable]
    public class InstructionDeleteWithCondition : Instruction
    {
        private Fields _ConditionFields = new Fields();

        [XmlElement("w")]
        public string Condition;

        [XmlArray("wf")]
        public Fields ConditionFields
        {
            get { return _ConditionFields; }
            // A null value becomes an empty set, so ValuesOf always gets a collection.
            set { _ConditionFields = value ?? new Fields(); }
        }

        public InstructionDeleteWithCondition()
        {
        }

        public InstructionDeleteWithCondition(string Table, string Condition)
        {
            this.Table = Table;
            this.Condition = Condition;
        }

        public InstructionDeleteWithCondition(string Table, string Condition, bool ErreurStop)
            : this(Table, Condition)
        {
            this.ErreurStop = ErreurStop;
        }

        public InstructionDeleteWithCondition(string Table, string Condition, params Field[] ConditionFields)
            : this(Table, Condition)
        {
            _ConditionFields = new Fields(ConditionFields);
        }

        public InstructionDeleteWithCondition(string Table, string Condition, Field[] ConditionFields, bool ErreurStop)
            : this(Table, Condition, ConditionFields)
        {
            this.ErreurStop = ErreurStop;
        }

        internal override int Execute(OperationExecution Execution)
        {
            var sql = new SqlText();
            string where = sql.Format(Condition, ValuesOf(Execution, _ConditionFields));
            // If the formatted condition is blank, WHERE is dropped and every row of the table is
            // deleted.
            sql.Append("DELETE FROM " + SqlText.Identifier(Table) + (string.IsNullOrWhiteSpace(where) ? "" : " WHERE " + where));
            return Execution.Execute(sql);
        }

        public override string ToString()
        {
            return "DELETE " + Table + " WHERE " + Condition;
        }
    }
}
