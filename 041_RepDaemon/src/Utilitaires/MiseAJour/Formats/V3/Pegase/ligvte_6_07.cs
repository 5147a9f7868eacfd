/*
 * Runs the embedded script V6.V6_06.ligvte_6_07.sql on every database, at version 6.0703 and
 * outside a transaction.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    /// <summary>Conversion de la version 6.7.03 pour la table ligvte</summary>
    internal class ligvte_6_07 : ConversionTable
    {
        #region Méthodes surchargées

        #region Abstraites
        protected override string Table { get => "ligvte"; }

        protected override decimal Version { get => 6.0703m; }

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
            Progress.Todo = 1;
            // The resource path names the V6_06 folder although the class is 6.07, and ligvte_6_08
            // runs this same script again.
            ExecuteSQLScript(ConversionTraitment, "V6.V6_06.ligvte_6_07.sql");
        }
        #endregion

        #region Virtuelles

        #endregion
        #endregion
    }
}
