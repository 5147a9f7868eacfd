/*
 * Cancels si_entcdecli rows whose type is Devis and whose etat is neither Close nor Annule, as
 * version 10.00. Each such row that IsCreation reports false for is logged, cancelled and saved.
 */
using RepMetier;
using System;
using System.ComponentModel.DataAnnotations;
using Npgsql;
using VReport;
using System.ServiceProcess;
using System.Runtime;
using System.Security.Policy;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using System.Linq;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class si_entcdecli_10_00 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_entcdecli"; }
        }

        protected override decimal Version
        {
            get
            {
                return 10.00M;
            }
        }
        protected override bool DoTransaction()
        {
            return false;
        }
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            var contexte = GetContexteMetier(ConversionTraitment);

            // The enum values are written into the SQL text as integers, and string.Join turns the
            // two excluded states into a comma-separated NOT IN list. ToList reads every id before
            // any row is changed.
            contexte.SqlList<long>(string.Format("SELECT no_si_entcdecli FROM si_entcdecli WHERE typecommande = {0} AND etat NOT IN ({1})", (int)piu_Ventes.CdeClient.MetierCdeClient.EnumTypeCdeClient.Devis,
                string.Join(",", new int[] { (int)piu_Ventes.CdeClient.MetierCdeClient.EnumEtatCdeClient.Close, (int)piu_Ventes.CdeClient.MetierCdeClient.EnumEtatCdeClient.Annule })))
                .ToList()
                .ForEach(u =>
                {
                    var devis = piu_Ventes.CdeClient.MetierCdeClient.LoadFromCdeClient(contexte, u);
                    // Rows for which IsCreation is true are skipped and left as they are.
                    if (!devis.IsCreation())
                    {
                        // This is logged before Annulation, so Etat shows the state the row had
                        // before it was cancelled.
                        contexte.Logs.Info("Annulation de la commande IPS {0} du {1} ({2})",
                            devis.CodeCdeFormated, devis.DateCde, devis.Etat);

                        devis.Annulation();
                        // There is no try/catch, so an exception on one row ends the ForEach and
                        // leaves the remaining rows unchanged.
                        devis.Sauvegarde(contexte, false);
                    }
                });
        }
    }
}
