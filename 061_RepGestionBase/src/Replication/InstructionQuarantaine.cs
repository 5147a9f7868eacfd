/*
 * Builds one replicated SQL statement for a single row, found by its internal key column. It
 * either writes the given quarantaine value on that row or, when SuppressionDefinitive is true,
 * deletes the row outright. The short XML attribute names keep serialized instructions small, and
 * XmlSerializer needs the parameterless constructor.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using RepCommon;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Mise à la corbeille d'une ligne (colonne quarantaine), sa restauration, ou sa suppression
    /// définitive.
    /// </summary>
    [Serializable]
    public class InstructionQuarantaine : Instruction
    {
        [XmlAttribute("n")]
        public string Numero;

        [XmlAttribute("q")]
        public int Quarantaine;

        /// <summary>
        /// True: the row is deleted.
        /// </summary>
        [XmlAttribute("d"), DefaultValue(false)]
        public bool SuppressionDefinitive;

        public InstructionQuarantaine()
        {
        }

        public InstructionQuarantaine(string Table, object Numero, TypeQuarantaine Quarantaine)
        {
            this.Table = Table;
            this.Numero = NumeroOf(Numero);
            this.Quarantaine = (int)Quarantaine;
        }

        /// <summary>
        /// Chains through the quarantine constructor, so an instance that is not a definitive
        /// deletion always sends the row to TypeQuarantaine.AQuarantaine.
        /// </summary>
        public InstructionQuarantaine(string Table, object Numero, bool SuppressionDefinitive)
            : this(Table, Numero, TypeQuarantaine.AQuarantaine)
        {
            this.SuppressionDefinitive = SuppressionDefinitive;
        }

        internal override string RowKey
        {
            // Each instance names exactly one row; the mass and conditional instructions return
            // null here instead.
            get { return Numero; }
        }

        internal override int Execute(OperationExecution Execution)
        {
            var sql = new SqlText();
            // A definitive deletion ignores Quarantaine; otherwise the stored int is written as a
            // short.
            if (SuppressionDefinitive)
                sql.Append("DELETE FROM " + SqlText.Identifier(Table));
            else
                sql.Append("UPDATE " + SqlText.Identifier(Table) + " SET quarantaine = " + sql.Typed((short)Quarantaine));
            // Both branches target only the row whose internal key column equals Numero, which
            // goes through sql.Value rather than being pasted into the text.
            sql.Append(" WHERE " + SqlText.Identifier(ChampInterne()) + " = " + sql.Value(Numero));
            return Execution.Execute(sql);
        }

        public override string ToString()
        {
            return "QUARANTAINE " + Table + " " + Numero + "=" + Quarantaine;
        }
    }
}
