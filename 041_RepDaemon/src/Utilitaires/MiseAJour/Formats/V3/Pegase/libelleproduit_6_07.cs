/*
 * Drops the k_produit_libelle index on every database through SQLExecuteNoError, with no TLR
 * check, and changes no rows.
 */
using TemplateObjet;
using RepCommon;
using RepGestionBase;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    /// <summary>Conversion de la version 6.7.03 pour la table libelleproduit</summary>
    internal class libelleproduit_6_07 : ConversionTable
    {
        #region Méthodes surchargées

        #region Abstraites
        protected override string Table { get => "libelleproduit"; }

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
            // The statement has no IF EXISTS, so a database without the index makes it error; this
            // call is the NoError variant, not SQLExecute.
            SQLExecuteNoError("DROP INDEX k_produit_libelle;");
        }
        #endregion

        #region Virtuelles

        #endregion
        #endregion
    }
}
