/*
 * Adds the erreur text column to operations at version 2.0401, one step after the 2.0400 typeop
 * addition on the same table.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_4
{
    class Operations_2_04bis : ConversionTable
    {
        protected override string Table => "operations";
        protected override decimal Version => 2.0401M;

        protected override bool DoTransaction() => true;

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The column is nullable with a NULL default, so existing rows simply hold NULL and
            // nothing has to be backfilled.
            SQLExecuteNoError("ALTER TABLE operations ADD COLUMN erreur TEXT DEFAULT NULL;");
            Progress.Done += 1;
        }
    }
}
