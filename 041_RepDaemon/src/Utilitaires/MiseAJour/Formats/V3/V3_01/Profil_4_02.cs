/*
 * Upgrades profil to version 4.020 by calling ChangeRightsForEveryone with true for
 * rCodeAccesPlugin, rCodeAccesPluginConfiguration and rCodeAccesPluginInstallation, then counts
 * one progress step done.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V3_01
{
    class Profil_4_02 : ConversionTable
    {
        protected override string Table
        {
            get { return "profil"; }
        }

        protected override decimal Version
        {
            get
            {
                // 4020 with three decimal places gives 4.020, which compares equal to 4.02 and is
                // above the 3.0xxx versions beside it.
                return new decimal(4020, 0, 0, false, 3);
            }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Calcul la progression
            Progress.Todo = 1;

            ChangeRightsForEveryone(ConversionTraitment, true, IOLicence.CSTRights.rCodeAccesPlugin);
            ChangeRightsForEveryone(ConversionTraitment, true, IOLicence.CSTRights.rCodeAccesPluginConfiguration);
            ChangeRightsForEveryone(ConversionTraitment, true, IOLicence.CSTRights.rCodeAccesPluginInstallation);
            ChangeRightsForEveryone(ConversionTraitment, true, IOLicence.CSTRights.rCodeAccesPluginConfiguration);

            Progress.Done++;
        }
    }
}
