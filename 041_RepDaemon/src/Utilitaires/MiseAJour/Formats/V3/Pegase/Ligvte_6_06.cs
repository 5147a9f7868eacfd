/*
 * Adds the nullable bigint column no_ligvtemodif to ligvte on every database, with no TLR check.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    /// <summary>Conversion de la version 6.6 pour la table ligvte</summary>
    internal class Ligvte_6_06 : ConversionTable
    {
        #region Méthodes surchargées

        #region Abstraites
        protected override string Table { get => "ligvte"; }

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

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The plain ALTER has no IF NOT EXISTS and goes through SQLExecute, not the NoError
            // variant, so a database that already has the column makes the statement error.
            SQLExecute(@"ALTER TABLE ligvte
   ADD COLUMN no_ligvtemodif bigint;");
        }
        #endregion

        #region Virtuelles

        #endregion
        #endregion
    }
}
