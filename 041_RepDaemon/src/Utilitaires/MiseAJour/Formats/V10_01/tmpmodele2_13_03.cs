/*
 * Converts tmpmodele.modele to jsonb. Cleanup drops the tmpmodelemvt and tmpmodelemvtlig tables,
 * although the reported table name is tmpmodele2.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class tmpmodele2_13_03 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "tmpmodele2";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 13.0301m;
            }
                
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // IF EXISTS keeps the cleanup working when either table is absent.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS tmpmodelemvt;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS tmpmodelemvtlig;");
        }


        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // There is no USING clause, so PostgreSQL must cast the current modele values to
            // jsonb. Any row whose value is not valid JSON makes the ALTER fail.
            SQLExecute("ALTER TABLE tmpmodele ALTER COLUMN modele TYPE jsonb;");

        }
    }
}
