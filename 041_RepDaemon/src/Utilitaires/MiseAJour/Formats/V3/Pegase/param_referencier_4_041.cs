/*
 * Second referencing step, at version 4.03101. It runs V4.V4_03.param_referencier_4_031.sql, and
 * CleanUp drops ref_Taille.
 */
using System;
using RepCommon;
using RepGestionBase;
using Npgsql;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class param_referencier_4_041 : ConversionTable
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
                return 4.031010M;
            }
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // Because it is unquoted, PostgreSQL folds ref_Taille to lower case, so the table
            // dropped is ref_taille; CASCADE takes dependent objects with it.
            SQLExecuteNoError("DROP TABLE ref_Taille CASCADE;");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            this.ExecuteSQLScript(ConversionTraitment, "V4.V4_03.param_referencier_4_031.sql");
            Progress.Done++;
        }
    }
}
