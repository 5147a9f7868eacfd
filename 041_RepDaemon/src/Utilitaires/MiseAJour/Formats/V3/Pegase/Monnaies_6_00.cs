/*
 * When Contexte.IsTLR is true and parites has no row with no_monnaies 16384, this queues an insert
 * of that row with parite 1 to the replicator. CleanUp is empty.
 */
using System;
using RepCommon.Constantes;
using RepGestionBase.Replication;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Monnaies_6_00 : ConversionTable
    {
        protected override string Table { get { return "monnaies"; } }
        protected override decimal Version { get { return 6.0m; } }
        protected override bool DoTransaction() { return false; }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            // rien
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            RepGestionBase.ContexteMetier Contexte = GetContexteMetier(ConversionTraitment);
            // && short-circuits, so the count query runs only when IsTLR is true. The query yields
            // true only when no matching row exists. A rerun after the row exists sends nothing.
            if (Contexte.IsTLR && (bool)Contexte.SQLReader("SELECT count(*) = 0 FROM parites WHERE no_monnaies = 16384"))
                Contexte.SendToReplicateur(new InsInsertMagic("parites", new Field("no_monnaies", "16384"), new Field("parite", 1m)
                    , new Field("date_validite", "2000-01-01")), RepPriorities.IncomingPositions, JobTypes.JobREPBase, null, false);
        }
    }
}
