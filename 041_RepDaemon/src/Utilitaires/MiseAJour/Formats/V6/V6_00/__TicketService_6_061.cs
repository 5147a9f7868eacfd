/*
 * Upgrade step for ticletservice at version 6.0610 whose conversion only runs the embedded script
 * V6.V6_06.ticketservice_6_061.sql. Its DoTransaction returns true, and its cleanup is empty.
 */
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V6.V6_00
{
    class TicletService_6_061 : ConversionTable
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
                return 6.0610M;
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
            // 6.0610 lies between the 6.06 and 6.0622 versions declared on the same table.
            ExecuteSQLScript(ConversionTraitment, "V6.V6_06.ticketservice_6_061.sql");
        }
    }
}
