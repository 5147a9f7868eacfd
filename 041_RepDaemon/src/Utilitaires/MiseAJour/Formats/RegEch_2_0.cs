/*
 * Adds an integer quarantaine column with default 0 to regech at version 2.000000, through
 * SQLCreateColumn with both flags true, and reports one unit of progress.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class RegEch_2_0 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "regech";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 2.000000M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            this.SQLCreateColumn("regech", "quarantaine", "integer", "0", true, true);
            Progress.Done++;
        }
    }
}
