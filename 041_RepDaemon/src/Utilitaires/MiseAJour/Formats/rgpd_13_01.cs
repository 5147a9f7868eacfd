/*
 * Calls ChangeRightsForEveryone with the Visible_Decalage_prix right and the flag true, running no
 * SQL; DoTransaction returns false and cleanup does nothing.
 */
using IOLicence;
using RepDaemon.Utilitaires.MiseAJour;
using TemplateObjet;
using static RepDaemon.Utilitaires.MiseAJour.ConversionTable;
using static TemplateObjet.ProgressTraitment;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class rgpd_13_01 : ConversionTable
    {
        protected override string Table { get { return "rgpd"; } }
        protected override decimal Version { get { return 13.01001m; } }

        protected override bool DoTransaction() { return false; }
        protected override void CleanUp(ProgressTraitment CleanUpTraitment) { }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // The single rights change counts as the one unit of progress.
            Progress.Todo = 1;
            ChangeRightsForEveryone(ConversionTraitment, true, CSTRights.Visible_Decalage_prix);
        }
    }
}
