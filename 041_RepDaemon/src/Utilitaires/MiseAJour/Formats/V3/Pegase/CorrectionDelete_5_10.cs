/*
 * Gives the ConversionTable base the settings for the correctiondelete table: its name, a version
 * number, a false DoTransaction answer and an empty CleanUp step.
 */
using System;

using RepDaemon.Utilitaires;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    partial class CorrectionDelete_5_10 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "correctiondelete";
            }//fin get
        }//fin _Table_

        protected override decimal Version
        {
            get
            {
                // The m suffix makes this a decimal, so 5.10008 is held exactly, with no binary
                // rounding.
                return 5.10008m;
            }//fin get
        }//fin _Version_

        protected override bool DoTransaction()
        {
            return false;
        }//fin _DoTransaction_

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }//fin _CleanUp_
    }
}
