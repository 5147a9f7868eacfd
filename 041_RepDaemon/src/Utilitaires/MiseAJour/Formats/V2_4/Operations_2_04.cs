/*
 * Adds the typeop column to operations at version 2.0400. The later 2.0401 step on the same table
 * adds erreur.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_4
{
    class Operations_2_04 : ConversionTable
    {
        protected override string Table => "operations";

        protected override decimal Version => 2.0400M;

        protected override bool DoTransaction() => true;

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // With NOT NULL and DEFAULT 1, every existing operation row gets typeop = 1 when the
            // column appears.
            SQLExecuteNoError("ALTER TABLE operations ADD COLUMN typeop INTEGER NOT NULL DEFAULT 1;");
            Progress.Done += 1;
        }
    }
}
