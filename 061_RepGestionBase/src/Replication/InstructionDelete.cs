/*
 * Deletes one row by its number column. The number is normalised by NumeroOf at construction,
 * stored as attribute n, and matched in a single DELETE.
 */
using System;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Suppression d'une ligne, désignée par son numéro.
    /// </summary>
    [Serializable]
    public class InstructionDelete : Instruction
    {
        [XmlAttribute("n")]
        public string Numero;

        public InstructionDelete()
        {
        }

        public InstructionDelete(string Table, object Numero)
        {
            this.Table = Table;
            this.Numero = NumeroOf(Numero);
        }

        /// <summary>
        /// The deleted row's number is what identifies the row for this instruction.
        /// </summary>
        internal override string RowKey
        {
            get { return Numero; }
        }

        internal override int Execute(OperationExecution Execution)
        {
            var sql = new SqlText();
            // The number goes through sql.Value rather than being pasted into the statement text.
            sql.Append("DELETE FROM " + SqlText.Identifier(Table) + " WHERE " + SqlText.Identifier(ChampInterne()) + " = " + sql.Value(Numero));
            return Execution.Execute(sql);
        }

        public override string ToString()
        {
            return "DELETE " + Table + " " + Numero;
        }
    }
}
