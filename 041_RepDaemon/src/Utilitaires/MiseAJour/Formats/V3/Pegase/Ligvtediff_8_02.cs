/*
 * Delayed migration step keyed "ligvte.diff" at version 8.0209. Only when IsTLR is set, it calls
 * MetierDebit.CalculTLRKey and then MetierEntrer.CalculTLRKey, each one repeatedly.
 */
using RepGestionBase;
using RepGestionBase.Replication;
using norteRo.Metier.Mouvement;
using piu_Ventes;
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    internal class Ligvtediff_8_02 : ConversionTable
    {
        protected override string Table =>
            "ligvte.diff";

        protected override decimal Version =>
            8.0209m;

        protected override bool DoTransaction()
        {
            return false;
        }

        public override bool DoDelayed()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            var ctxReplicateur = GetContexteMetier(ConversionTraitment);
            if (ctxReplicateur.IsTLR)
            {
                // Each empty do-while repeats its call until the call returns zero or less. The
                // debit pass finishes before the entrer pass starts, and neither loop has any
                // other exit.
                do { } while (MetierDebit.CalculTLRKey(ctxReplicateur) > 0);
                do { } while (MetierEntrer.CalculTLRKey(ctxReplicateur) > 0);
            }
        }
    }
}
