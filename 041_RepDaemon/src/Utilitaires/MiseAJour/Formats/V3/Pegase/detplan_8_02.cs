/*
 * Registers the detplan step at version 8.0310, run without a transaction. Its conversion issues
 * no SQL and only reports one unit of work, so the SQL this class carries sits in CleanUp.
 */
using RepGestionBase;
using RepGestionSQL;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class detplan_8_02 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "detplan";
            }
        }
        protected override decimal Version
        {
            get
            {
                return 8.0310m;
            }
        }
        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            // CleanUp drops the two indexes ix_famille_detplan_detplan and
            // ix_rayon_detplan_detplan; rfsDIF_8_02 issues the same two drops.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP INDEX ix_famille_detplan_detplan;"); // pas re-création de la contrainte
            SQLExecuteCleanUp(CleanUpTraitment, "DROP INDEX ix_rayon_detplan_detplan;");
        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;
        }
    }
}
