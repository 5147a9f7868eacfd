/*
 * Converts the groupe_taille structures for version 5.09004 by running the script
 * V5.V5_09.ModeleGrilleTaille_5_9.sql in a transaction. CleanUp removes the objects that tie
 * grille_qte and grille_taille to groupe_taille, then the table itself. It also recreates the
 * immodeles update trigger on modele.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Groupe_Taille_5_09 : ConversionTable
    {
        override protected string Table => "groupe_taille";
        protected override decimal Version => 5.09004M;
        protected override bool DoTransaction() => true;

        /// <summary>
        /// The order matters: the function, then the constraints and no_groupe_taille columns on
        /// grille_qte and grille_taille, are removed before groupe_taille is dropped, so nothing
        /// still refers to that table when it goes.
        /// </summary>
        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION updatetaille(bigint, bigint, bigint);");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE grille_qte DROP CONSTRAINT grille_qte_no_groupe_taille_fkey;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE grille_qte DROP CONSTRAINT grille_qte_no_grille_qte_key cascade;;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE grille_qte DROP COLUMN no_groupe_taille;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE grille_taille DROP CONSTRAINT grille_taille_no_grille_taille_key;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE grille_taille DROP CONSTRAINT grille_taille_no_groupe_taille_fkey cascade;;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE grille_taille DROP COLUMN no_groupe_taille;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE groupe_taille;");
            SQLExecuteCleanUp(CleanUpTraitment, "CREATE TRIGGER immodeles BEFORE UPDATE ON modele  FOR EACH ROW   EXECUTE PROCEDURE immodeles();");
        }
        override protected void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V5.V5_09.ModeleGrilleTaille_5_9.sql");
        }
    }
}
