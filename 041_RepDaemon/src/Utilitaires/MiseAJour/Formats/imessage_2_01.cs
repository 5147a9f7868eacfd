/*
 * Runs the embedded script V2.V2_1.imessage_2_01.sql for imessage at version 2.0100, with false as
 * the last argument, and counts one unit of progress.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class imessage_2_01 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "imessage";
            }
        }

        protected override decimal Version
        {
            get { return 2.0100M; }
        }

        /// <summary>
        /// Tells the ConversionTable base true for this step.
        /// </summary>
        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            this.ExecuteSQLScript(ConversionTraitment, "V2.V2_1.imessage_2_01.sql", false);

            Progress.Done++;
        }
    }
}
