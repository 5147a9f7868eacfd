/*
 * At version 2.0800, adds a no_entech column to entcde, links it to entech through a foreign key,
 * then runs V2.V2_8.Entcde_2_08.sql.
 */
using TemplateObjet;
using static RepDaemon.Utilitaires.MiseAJour.ConversionTable;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_8
{
    class EntCde_2_08 : ConversionTable
    {
        protected override string Table => "entcde";
        protected override decimal Version => 2.0800M;

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            SQLExecute("ALTER TABLE entcde ADD COLUMN no_entech bigint");
            // The column must exist before the constraint can refer to it. Existing rows hold NULL
            // there, and NULL always passes a foreign key check.
            SQLExecute("ALTER TABLE entcde ADD CONSTRAINT entcde_entech_fkey FOREIGN KEY (no_entech) REFERENCES entech (no_entech)");

            ExecuteSQLScript(ConversionTraitment, "V2.V2_8.Entcde_2_08.sql");
            Progress.Done += 1;
        }
    }
}
