/*
 * On TLR databases only, finds every detvte row whose pv exceeds 150000 and queues one UPDATE per
 * row that copies pvt into pv. It then sends the whole batch to the replicator as a journal job at
 * priority 0, and other databases leave Conversion without touching anything.
 */
using System.Collections.Generic;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet;
using RepPriorities = RepCommon.Constantes.RepPriorities;
using JobTypes = RepCommon.Constantes.JobTypes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    /// <summary>Conversion de la version 6.05 pour la table correction</summary>
    internal class Correction_vente_6_05 : ConversionTable
    {
        #region Méthodes surchargées

        #region Abstraites
        protected override string Table { get => "correction"; }

        protected override decimal Version { get => 6.05m; }

        public override bool DoDelayed()
        {
            return false;
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Declares a single unit of progress, whatever the number of rows found.
            Progress.Todo = 1;
            ContexteReplicateur ctx = GetContexteMetier(ConversionTraitment);
            if (!ctx.IsTLR)
            {
                return;
            }
            // Only ids are fetched here; the new value comes from pvt inside each UPDATE, so it is
            // read when the statement runs, not now.
            List<long> listdetvte = ctx.SqlList<long>($"SELECT no_detvte FROM detvte WHERE pv > 150000");
            Instructions ins = new Instructions();
            foreach (long detvte in listdetvte)
            {
                ins.Add(new InstSQL($"UPDATE detvte SET pv = pvt WHERE no_detvte = {detvte}"));
            }
            // An empty selection sends nothing to the replicator.
            if (ins.Count > 0)
            {
                ctx.SendToReplicateur(100, ins, RepPriorities.Priority0, JobTypes.JobJournal);
            }
        }
        #endregion

        #region Virtuelles

        #endregion
        #endregion
    }
}
