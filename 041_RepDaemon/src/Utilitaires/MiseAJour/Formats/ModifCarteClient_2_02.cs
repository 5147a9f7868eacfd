/*
 * Applies the carte changes for version 2.02 by running the embedded script
 * V2.V2_2.ModifCarteClient_2_02.sql, counted as one progress step.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class ModifCarteClient_2_02 : ConversionTable
    {
        protected override string Table { get { return "carte"; } }
        protected override decimal Version { get { return 2.02M; } }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V2.V2_2.ModifCarteClient_2_02.sql", false);
    
            Progress.Done++;
        }
    }
}
