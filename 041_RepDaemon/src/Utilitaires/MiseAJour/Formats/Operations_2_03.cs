/*
 * Runs the embedded V2.V2_3.Operations_2_03.sql script on operations for version 2.0304 as one
 * progress step, with DoTransaction overridden to return true.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Operations_2_03 : ConversionTable
    {
        protected override string Table { get { return "operations"; } }
        protected override decimal Version { get { return 2.0304M; } }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {         
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V2.V2_3.Operations_2_03.sql", true);

            Progress.Done++;
        }
    }
}
