/*
 * Migration step for entcde at version 8.0220. It adds the bigint column no_entcdelien, makes it a
 * foreign key to entcde's own no_entcde, then runs the V8_02 script; CleanUp drops the
 * four-argument function misejourlien.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    internal class EntCde_8_02 : ConversionTable
    {
        protected override string Table =>
            "entcde";

        protected override decimal Version =>
            8.0220m;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION public.misejourlien(bigint, bigint, integer, integer);");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            SQLCreateColumn("entcde", "no_entcdelien", "bigint", null, false, true);
            // The constraint needs the column created just above. With ON DELETE SET NULL,
            // deleting a referenced entcde row clears the link in the rows pointing to it instead
            // of deleting them.
            SQLExecuteNoError("ALTER TABLE entcde ADD CONSTRAINT entcde_no_entcdelien_fkey FOREIGN KEY(no_entcdelien)\r\n                        REFERENCES entcde(no_entcde) MATCH SIMPLE\r\n                        ON UPDATE CASCADE ON DELETE SET NULL;");
            ExecuteSQLScript(ConversionTraitment, "V8.V8_02.EntCde_8.02.sql");
        }
    }
}
