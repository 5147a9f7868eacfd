/*
 * Applies the listediffusion changes for version 2.02 by running the embedded script
 * V2.V2_2.ListeDiffusion_2_02.sql, counted as one progress step.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class ListeDiffusion_2_02 : ConversionTable
    {
        protected override string Table { get { return "listediffusion"; } }
        protected override decimal Version { get { return 2.02000M; } }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V2.V2_2.ListeDiffusion_2_02.sql", false);

            Progress.Done++;
        }
    }
}
