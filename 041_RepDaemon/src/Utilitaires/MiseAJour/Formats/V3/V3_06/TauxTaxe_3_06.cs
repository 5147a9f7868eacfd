/*
 * Runs script V3.V3_06.TauxTaxe_3_06.sql for tauxtaxe at version 3.06 as one progress step, with
 * no DoTransaction or CleanUp override.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V3_06
{
    public class TauxTaxe_3_06 : ConversionTable
    {
        protected override string Table
        {
            get { return "tauxtaxe"; }
        }

        protected override decimal Version
        {
            get
            {
                return new decimal(3.06);
            }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Calcul la progression
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V3.V3_06.TauxTaxe_3_06.sql");

            Progress.Done++;
        }
    }
}
