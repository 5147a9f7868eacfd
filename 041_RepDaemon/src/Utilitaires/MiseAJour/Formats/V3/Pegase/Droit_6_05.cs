/*
 * Applies two rights changes through the base ChangeRightsForEveryone helper, each pairing one
 * CSTRights constant with a one-element array of another. Unlike the TLR-only steps here, it runs
 * on every database with no TLR check.
 */
using IOLicence;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    /// <summary>Conversion de la version 6.05 pour la table droit</summary>
    internal class Droit_6_05 : ConversionTable
    {
        #region Méthodes surchargées

        #region Abstraites
        protected override string Table { get => "droit"; }

        protected override decimal Version { get => 6.05m; }

        public override bool DoDelayed()
        {
            return false;
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Progress is declared as one step although two changes follow, and the two calls run
            // in the order written.
            Progress.Todo = 1;
            ChangeRightsForEveryone(ConversionTraitment, CSTRights.VenteStockModifAvla3, new[] { CSTRights.DevisStockModifAvla3 });
            ChangeRightsForEveryone(ConversionTraitment, CSTRights.VenteStockModifAvlReap3, new[] { CSTRights.DevisStockModifAvlReap3 });
        }

        #endregion

        #region Virtuelles

        #endregion
        #endregion
    }
}
