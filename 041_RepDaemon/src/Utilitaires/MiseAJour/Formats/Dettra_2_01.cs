/*
 * Runs the embedded script V2.V2_1.DetTra_2_01.sql for the dettra table at version 2.0104, with
 * false as the last argument, and counts one unit of progress.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Dettra_2_01 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "dettra";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 2.0104M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            this.ExecuteSQLScript(ConversionTraitment, "V2.V2_1.DetTra_2_01.sql", false);

            Progress.Done++;
        }
    }
}
