/*
 * Adds the integer column statutvte, with default 0, to si_detcdecli as one unit of progress.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class si_detcdecli_3_50 : ConversionTable
    {
        protected override String Table { get { return "si_detcdecli"; } }

        /// <summary>
        /// decimal(40001, 0, 0, false, 4) is 40001 / 10^4 = 4.0001.
        /// </summary>
        protected override decimal Version { get { return new decimal(40001, 0, 0, false, 4); } }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            SQLCreateColumn("si_detcdecli", "statutvte", "integer", "0", true, true);

            Progress.Done++;
        }
    }
}
