/*
 * Runs the V1.V1_12.Banque_1_12.sql script for the banque table, tagged version 1.12013, and
 * reports a single unit of progress.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Banque_1_12 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "banque";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 1.12013M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            this.ExecuteSQLScript(ConversionTraitment, "V1.V1_12.Banque_1_12.sql", false);

            Progress.Done++;
        }
    }
}
