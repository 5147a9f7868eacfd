/*
 * Runs script V4.V4_04.Monnaies_4_04.sql for monnaies at version 4.0501 (40501 with scale 4) as
 * one progress step; CleanUp is empty.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V4.v4_04
{
    class Monnaies_4_04 : ConversionTable
    {
        protected override string Table
        {
            get { return "monnaies"; }
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        protected override decimal Version
        {
            get
            {
                // 4.0501 is above the 4.04000 of facture_4_04, although both files sit under
                // v4_04.
                return new decimal(40501, 0, 0, false, 4);
            }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Calcul la progression
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V4.V4_04.Monnaies_4_04.sql");

            Progress.Done++;
        }
    }
}
