/*
 * Adds a boolean promotion column to entsol at version 1.11000 through SQLCreateColumn, with false
 * as the default, and reports one unit of progress.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class EntSol_1_11 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "entsol";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 1.11000M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            this.SQLCreateColumn("entsol", "promotion ", "boolean", "false", true, true);

            Progress.Done++;
        }
    }
}
