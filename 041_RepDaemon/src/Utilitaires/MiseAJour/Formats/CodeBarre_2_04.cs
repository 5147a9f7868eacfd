/*
 * Applies the codebarre changes for version 2.04 by running the embedded script
 * V2.V2_4.CodeBarre_2_04.sql through ExecuteSQLScript, counted as one progress step.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class CodeBarre_2_04 : ConversionTable
    {
        protected override string Table { get { return "codebarre"; } }
        protected override decimal Version { get { return 2.04M; } }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V2.V2_4.CodeBarre_2_04.sql", true);
            
            Progress.Done++;
        }
    }
}
