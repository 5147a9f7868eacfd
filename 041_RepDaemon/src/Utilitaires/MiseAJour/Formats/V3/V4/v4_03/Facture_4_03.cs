/*
 * Upgrades facture to version 4.03000 (403000 with scale 5). It adds boolean t_annulation with
 * default 0 and bigint columns no_last_facture and t_no_new_facture, then runs script
 * V4.V4_03.Facture_4_03.sql. DoTransaction returns true, and CleanUp does nothing.
 */
using RepCommon.Constantes;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V4.v4_03
{
    class Facture_4_03 : ConversionTable
    {
        protected override string Table
        {
            get { return "facture"; }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        protected override decimal Version => new decimal(403000, 0, 0, false, 5);

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Calcul la progression
            Progress.Todo = 1;
            SQLCreateColumn("facture", "t_annulation", "boolean", "0", true, false);
            SQLCreateColumn("facture", "no_last_facture", "bigint", null, false, false);
            SQLCreateColumn("facture", "t_no_new_facture", "bigint", null, false, false);
            ExecuteSQLScript(ConversionTraitment, "V4.V4_03.Facture_4_03.sql");

            Progress.Done++;
        }
    }
}
