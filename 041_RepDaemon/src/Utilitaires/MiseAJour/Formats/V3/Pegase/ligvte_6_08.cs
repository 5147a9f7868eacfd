/*
 * Reruns the ligvte_6_07 script and runs the DetVte_6_08 script. It then recomputes entvte.ca_reel
 * for every sale header that has at least one cancelled ligvte line.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    /// <summary>Conversion de la version 6.8.05 pour la table ligvte</summary>
    internal class ligvte_6_08 : ConversionTable
    {
        #region Méthodes surchargées

        #region Abstraites
        protected override string Table { get => "ligvte"; }

        /// <summary>
        /// 6.080500m equals 6.0805m, since trailing zeros do not change decimal comparisons.
        /// </summary>
        protected override decimal Version { get => 6.080500m; }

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
            ExecuteSQLScript(ConversionTraitment, "V6.V6_06.ligvte_6_07.sql");
            ExecuteSQLScript(ConversionTraitment, "V6.V6_08.DetVte_6_08.sql");
            // Runs after both scripts; ca_reel becomes the sum of pvt - remise over all detail
            // rows of the header, cancelled lines included, or 0 through COALESCE when there are
            // none.
            SQLExecute("update entvte set ca_reel = \r\n(SELECT COALESCE(SUM(pvt - remise), 0)\r\n FROM detvte\r\n LEFT JOIN ligvte USING(no_ligvte)\r\n WHERE ligvte.no_entvte = entvte.no_entvte)\r\n WHERE no_entvte in(select distinct no_entvte from ligvte where annulation = true )");
        }
        #endregion

        #region Virtuelles

        #endregion
        #endregion
    }
}
