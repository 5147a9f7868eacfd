/*
 * Rebuilds the referencing parameters by running V4.V4_03.param_referencier_4_03.sql at version
 * 4.03. CleanUp drops the four ref_niveau tables.
 */
using System;
using RepCommon;
using RepGestionBase;
using Npgsql;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class param_referencier_4_04 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "param_referencier";
            }
        }

        // Conversion
        protected override decimal Version
        {

            get
            {
                // 4.030000M sits below the 4.031010M that the other param_referencier step
                // declares for the same table.
                return 4.030000M;
            }
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // CASCADE also drops views and foreign keys that depend on each table. Each of the
            // four drops is its own statement through SQLExecuteNoError.
            SQLExecuteNoError("DROP TABLE ref_niveau1 CASCADE;");
            SQLExecuteNoError("DROP TABLE ref_niveau2 CASCADE;");
            SQLExecuteNoError("DROP TABLE ref_niveau3 CASCADE;");
            SQLExecuteNoError("DROP TABLE ref_niveau4 CASCADE;");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            this.ExecuteSQLScript(ConversionTraitment, "V4.V4_03.param_referencier_4_03.sql");
            Progress.Done++;
        }
    }
}
