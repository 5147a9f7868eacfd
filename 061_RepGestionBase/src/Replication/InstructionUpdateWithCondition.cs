/*
 * Updates every row of a table that meets a free-text SQL condition. The condition's {0}, {1}...
 * placeholders are filled from the values of ConditionFields through the statement's SqlText. The
 * SET clause comes from the inherited field list and is built before the condition, in the same
 * SqlText.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Mise à jour des lignes qui remplissent une condition. In the condition, {0}, {1}... are the
    /// values of the condition fields.
    /// </summary>
    [Serializable]
    public class InstructionUpdateWithCondition : InstructionUpdate
    {
        private Fields _ConditionFields = new Fields();

        [XmlElement("w")]
        public string Condition;

        [XmlArray("wf")]
        public Fields ConditionFields
        {
            get { return _ConditionFields; }
            // Assigning null, as a serializer may, leaves an empty list, so Execute always has a
            // list to read.
            set { _ConditionFields = value ?? new Fields(); }
        }

        public InstructionUpdateWithCondition()
        {
        }

        public InstructionUpdateWithCondition(string Table, IEnumerable<Field> Fields, string Condition)
            : base(Table, Fields)
        {
            this.Condition = Condition;
        }

        public InstructionUpdateWithCondition(string Table, IEnumerable<Field> Fields, string Condition, params Field[] ConditionFields)
            : base(Table, Fields)
        {
            this.Condition = Condition;
            _ConditionFields = new Fields(ConditionFields);
        }

        /// <summary>
        /// ErreurStop is inherited; of these constructors, only this one sets it.
        /// </summary>
        public InstructionUpdateWithCondition(string Table, IEnumerable<Field> Fields, string Condition, Field[] ConditionFields, bool ErreurStop)
            : this(Table, Fields, Condition, ConditionFields)
        {
            this.ErreurStop = ErreurStop;
        }

        internal override string RowKey
        {
            // No row key: the rows touched are only known once the condition runs.
            get { return null; }
        }

        internal override int Execute(OperationExecution Execution)
        {
            var sql = new SqlText();
            string sets = Sets(Execution, sql);
            // Example: Condition "no_membre = {0}" with one condition field holding 42 gives the
            // WHERE text, with 42 passed through the statement as a value.
            string where = sql.Format(Condition, ValuesOf(Execution, _ConditionFields));
            // A condition that is blank after formatting drops the WHERE entirely, so the update
            // then reaches every row of the table.
            sql.Append("UPDATE " + SqlText.Identifier(Table) + " SET " + sets + (string.IsNullOrWhiteSpace(where) ? "" : " WHERE " + where));
            return Execution.Execute(sql);
        }

        public override string ToString()
        {
            return "UPDATE " + Table + " WHERE " + Condition;
        }
    }
}
