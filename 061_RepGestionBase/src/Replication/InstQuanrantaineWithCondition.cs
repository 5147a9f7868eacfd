/*
 * Sets the quarantaine column of every row matching Condition to the stored TypeQuarantaine code,
 * in a single UPDATE.
 */
using System;
using System.Xml.Serialization;
using RepCommon;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Mise à la corbeille (ou restauration) des lignes qui remplissent une condition.
    /// </summary>
    [Serializable]
    public class InstQuanrantaineWithCondition : Instruction
    {
        [XmlElement("w")]
        public string Condition;

        /// <summary>
        /// Kept as int for serialization; Execute narrows it to short for the SQL value.
        /// </summary>
        [XmlAttribute("q")]
        public int Quarantaine;

        public InstQuanrantaineWithCondition()
        {
        }

        public InstQuanrantaineWithCondition(string Table, string Condition, TypeQuarantaine Quarantaine)
        {
            this.Table = Table;
            this.Condition = Condition;
            this.Quarantaine = (int)Quarantaine;
        }

        internal override int Execute(OperationExecution Execution)
        {
            var sql = new SqlText();
            sql.Append("UPDATE " + SqlText.Identifier(Table) + " SET quarantaine = " + sql.Typed((short)Quarantaine));
            // A blank condition drops WHERE, so every row of the table is updated; the condition
            // is appended as text, with no field values filled in.
            if (!string.IsNullOrWhiteSpace(Condition))
                sql.Append(" WHERE " + Condition);
            return Execution.Execute(sql);
        }

        public override string ToString()
        {
            return "QUARANTAINE " + Table + " WHERE " + Condition;
        }
    }
}
