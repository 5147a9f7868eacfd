/*
 * Upgrade step for ticletservice at version 6.06 whose conversion only runs the embedded script
 * V6.V6_06.ticketservice_6_06.sql. Its DoTransaction returns true, unlike the invoice steps of
 * this folder. Its cleanup is empty.
 */
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V6.V6_00
{
    class TicletService_6_06 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "ticletservice";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 6.06M;
            }
        }

        public override bool DoDelayed()
        {
            return false;
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {

        }

        /// <param name="ConversionTraitment">Le Traitement</param>
        /// <param name="Progress">Objet pour notifier la progresion</param>
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // 6.06 is the lowest of the three versions declared on ticletservice in this folder,
            // below 6.0610 and 6.0622.
            ExecuteSQLScript(ConversionTraitment, "V6.V6_06.ticketservice_6_06.sql");
        }
    }
}
