/*
 * Migration step for compterpassage at version 8.0200 that adds the tagmeta column as character
 * varying(50) through SQLExecuteNoError, with DoTransaction answering false and no cleanup work.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    internal class CompterPassage_8_02 : ConversionTable
    {
        protected override string Table =>
            "compterpassage";

        protected override decimal Version =>
            8.0200m;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // A single unit of progress for the one ALTER statement.
            Progress.Todo = 1;
            SQLExecuteNoError("ALTER TABLE compterpassage  ADD COLUMN tagmeta character varying(50);");
        }
    }
}
