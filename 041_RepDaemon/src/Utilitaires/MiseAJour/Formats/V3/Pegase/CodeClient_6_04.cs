/*
 * Registers the diff.client conversion step for version 6.04002. Its Conversion and CleanUp do
 * nothing, so running it only records the step, and it asks to be delayed and to run without a
 * transaction.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    /// <summary>Conversion de la version 6.04.002 pour la table client</summary>
    internal class CodeClient_6_04 : ConversionTable
    {
        #region Méthodes surchargées

        #region Abstraites
        protected override string Table { get => "diff.client"; }

        protected override decimal Version { get => 6.04002m; }

        /// <summary>
        /// Returns true, the setting shared with the other diff.* steps here, while the plain-table
        /// steps return false.
        /// </summary>
        public override bool DoDelayed()
        {
            return true;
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
        }
        #endregion

        #region Virtuelles

        #endregion
        #endregion
    }
}
