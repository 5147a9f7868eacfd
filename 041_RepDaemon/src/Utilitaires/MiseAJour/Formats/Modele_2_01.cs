/*
 * For re_critmod at version 2.0111, runs the Critmod_2_01 script, makes sure critmod has an
 * updaterecherche boolean defaulting to true, then sets it to true on every row.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Modele_2_01 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "re_critmod";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 2.0111M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            this.ExecuteSQLScript(ConversionTraitment, "V2.V2_1.Critmod_2_01.sql", false);

            this.SQLCreateColumn("critmod", "updaterecherche", "boolean", "true", true, true);

            // The explicit update sets true on all rows, whatever value they held before, and not
            // only on rows that receive the default.
            this.SQLExecute("UPDATE critmod SET updaterecherche = true");

            Progress.Done++;
        }
    }
}
