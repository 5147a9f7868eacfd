/*
 * Moves every entmvt row with flag_type 65 to 13 at version 2.0000. Rows with other values are
 * untouched, and a second run finds nothing left to change.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Entmvt_2_0 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "entmvt";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 2.0000M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            this.SQLExecute("UPDATE entmvt SET flag_type  = 13 WHERE flag_type = 65");
            Progress.Done++;
        }
    }
}
