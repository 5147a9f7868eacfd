using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Début ou fin d'une resynchronisation générale. The start asks every replicator in service
    /// for it: rep_sync then holds one row per replicator, in state 0 (asked); the rows are
    /// numbered where the operation is made and replayed with the same numbers. The end empties
    /// rep_sync.
    /// </summary>
    [Serializable]
    public class InstGeneralResync : Instruction
    {
        /// <summary>
        /// True for the start, false for the end
        /// </summary>
        [XmlAttribute("d")]
        public bool Debut;

        /// <summary>
        /// Demandes de la resynchronisation : numéro de la demande, numéro du réplicateur
        /// </summary>
        [XmlArray("rq"), XmlArrayItem("r")]
        public List<Fields> Demandes;

        public InstGeneralResync()
        {
            Table = "rep_sync";
        }

        public InstGeneralResync(bool Debut)
            : this()
        {
            this.Debut = Debut;
        }

        internal override int Execute(OperationExecution Execution)
        {
            int rows = Execution.Execute(new SqlText("DELETE FROM rep_sync"));
            if (!Debut)
                return rows;
            if (Demandes == null)
            {
                var replicateurs = new List<string>();
                var sql = new SqlText("SELECT no_rep_replicateur::text FROM rep_replicateur WHERE quarantaine = 0 ORDER BY no_rep_replicateur");
                using (DbCommand command = sql.CreateCommand(Execution.Connection))
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        replicateurs.Add(reader.GetString(0));
                }
                var demandes = new List<Fields>();
                foreach (string replicateur in replicateurs)
                    demandes.Add(new Fields { new Field("no_rep_sync", Execution.NewId("rep_sync")), new Field("no_rep_replicateur", replicateur) });
                Demandes = demandes;
                Execution.OnUndo(() => Demandes = null);
            }
            foreach (Fields demande in Demandes)
                rows += new InstructionInsert("rep_sync", demande) { NumeroAuto = false }.Execute(Execution);
            return rows;
        }

        public override string ToString()
        {
            return Debut ? "RESYNC début" : "RESYNC fin";
        }
    }
}
