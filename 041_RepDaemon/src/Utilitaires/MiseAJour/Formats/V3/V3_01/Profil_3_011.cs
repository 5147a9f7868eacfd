/*
 * Upgrades profil to version 3.0110 (30110 with scale 4) by calling ChangeRightsForEveryone with
 * true for rConnectionVersPlateformeFrance and rDecoDuplCoutReference. Its version is just above
 * the 3.0100 that Profil_3_01 declares for the same table.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V3_01
{
    class Profil_3_011 : ConversionTable
    {
        protected override string Table
        {
            get { return "profil"; }
        }

        protected override decimal Version
        {
            get
            {
                return new decimal(30110, 0, 0, false, 4);
            }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Calcul la progression
            Progress.Todo = 1;

            ChangeRightsForEveryone(ConversionTraitment, true, IOLicence.CSTRights.rConnectionVersPlateformeFrance);
            ChangeRightsForEveryone(ConversionTraitment, true, IOLicence.CSTRights.rDecoDuplCoutReference);

            Progress.Done++;
        }
    }
}
