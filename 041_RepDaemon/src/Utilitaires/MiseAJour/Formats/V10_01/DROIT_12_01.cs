/*
 * Applies the 12.01 rights change by calling ChangeRightsForEveryone with the PERSONALISEUR and
 * PAGE_ASSOCIE constants; unlike its neighbours it keeps the base DoTransaction and CleanUp.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class droit_12_01 : ConversionTable
    {
        protected override String Table
        {
            get
            {
                return "droit";
            }
        }

        protected override decimal Version
        {
            get
            {
                // 12.010M has the value 12.01, below every 12.02xx version in this folder.
                return 12.010M;
            }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ChangeRightsForEveryone(ConversionTraitment, IOLicence.CSTRights.PERSONALISEUR, IOLicence.CSTRights.PAGE_ASSOCIE);
        }
    }
}
