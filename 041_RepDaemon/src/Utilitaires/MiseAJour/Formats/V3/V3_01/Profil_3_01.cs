/*
 * Upgrades profil to version 3.0100 by calling ChangeRightsForEveryone with true for rights
 * rMouvement_ReporterUnAutreMouvement and rMouvement_ExpRefMouvement.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V3_01
{
    class Profil_3_01 : ConversionTable
    {
        protected override string Table
        {
            get { return "profil"; }
        }

        protected override decimal Version
        {
            get
            {
                return new decimal(30100, 0, 0, false, 4);
            }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Calcul la progression
            Progress.Todo = 1;

            ChangeRightsForEveryone(ConversionTraitment, true, IOLicence.CSTRights.rMouvement_ReporterUnAutreMouvement);
            ChangeRightsForEveryone(ConversionTraitment, true, IOLicence.CSTRights.rMouvement_ExpRefMouvement);

            Progress.Done++;
        }
    }
}
