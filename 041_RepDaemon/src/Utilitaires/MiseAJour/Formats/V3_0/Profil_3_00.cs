/*
 * At version 3.0001, applies a rights change to every profile through ChangeRightsForEveryone,
 * counted as one progress unit.
 */
using IOLicence;
using TemplateObjet;
using static RepDaemon.Utilitaires.MiseAJour.ConversionTable;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3_0
{
    class Profil_3_00 : ConversionTable
    {
        protected override string Table => "profil";
        protected override decimal Version => 3.0001M;

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The call passes true and an array holding only CSTRights.ConnectToNetwork.
            ChangeRightsForEveryone(ConversionTraitment, true, new CSTRights[] { CSTRights.ConnectToNetwork });
            Progress.Done += 1;
        }
    }
}
