/*
 * Runs the V1.V1_11.Parites_1_11.sql script for the parites table, tagged version 1.12005, with
 * false as the last argument, and reports one unit of progress.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Parites_1_11 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "parites";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 1.12005M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            this.ExecuteSQLScript(ConversionTraitment, "V1.V1_11.Parites_1_11.sql", false);

            Progress.Done++;
        }
    }
}
