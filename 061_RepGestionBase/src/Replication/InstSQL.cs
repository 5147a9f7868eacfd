/*
 * Holds a raw SQL statement, stored as the XML element's text, and runs it unchanged through the
 * execution.
 */
using System;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Instruction SQL écrite telle quelle, rejouée telle quelle.
    /// </summary>
    [Serializable]
    public class InstSQL : Instruction
    {
        [XmlText]
        public string SQL;

        public InstSQL()
        {
        }

        public InstSQL(string SQL)
        {
            this.SQL = SQL;
        }

        internal override int Execute(OperationExecution Execution)
        {
            int rows = Execution.Execute(new SqlText(SQL));
            // A negative count becomes 0, so totals summed from it are never lowered.
            return rows < 0 ? 0 : rows;
        }

        public override string ToString()
        {
            return "SQL " + SQL;
        }
    }
}
