/*
 * Registers the 6.06 step for the droit table with an empty Conversion and CleanUp, so it changes
 * no data; it is not delayed and runs without a transaction.
 */
using TemplateObjet;
using IOLicence;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    /// <summary>Conversion de la version 6.06 pour la table droit</summary>
    internal class Droit_6_06 : ConversionTable
    {
        #region Méthodes surchargées

        #region Abstraites
        protected override string Table { get => "droit"; }

        protected override decimal Version { get => 6.06m; }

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

        /// <summary>
        /// Leaves the progress total unset, since no work is done.
        /// </summary>
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
        }
        #endregion

        #region Virtuelles

        #endregion
        #endregion
    }
}
