/*
 * On TLR databases only, resets the FILE_REVISION entry of internaldatas to the string '0'; other
 * databases return before any SQL runs.
 */
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    /// <summary>Conversion de la version 6.03.001 pour la table internaldatas</summary>
    internal class Internaldate_6_03 : ConversionTable
    {
        #region Méthodes surchargées

        #region Abstraites
        /// <summary>
        /// This Table key differs from the internaldatas name used in the UPDATE, so the key alone
        /// does not name the table written.
        /// </summary>
        protected override string Table { get => "Internaldate"; }

        protected override decimal Version { get => 6.03001m; }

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
            ContexteReplicateur ctx = GetContexteMetier(ConversionTraitment);
            if (!ctx.IsTLR)
            {
                return;
            }
            // Uses the NoError variant rather than SQLExecute, and no row is inserted when
            // FILE_REVISION is absent.
            SQLExecuteNoError("UPDATE internaldatas set data_value = '0' WHERE data_name = 'FILE_REVISION';");
        }
        #endregion

        #region Virtuelles

        #endregion
        #endregion
    }
}
