/*
 * Changes the type of internaldatas.data_value to TEXT at version 2.0400 with a single statement,
 * counted as one unit of progress.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_4
{
    class InternalDatas_2_04 : ConversionTable
    {
        protected override string Table => "internaldatas";
        protected override decimal Version => 2.0400M;

        protected override bool DoTransaction() => true;

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // PostgreSQL casts every existing value to TEXT in place, so stored data is kept. Here
            // the plain SQLExecute is used, not the NoError variant.
            SQLExecute("ALTER TABLE internaldatas ALTER COLUMN data_value TYPE TEXT");
            Progress.Done += 1;
        }
    }
}
