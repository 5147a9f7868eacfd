/*
 * Reworks tmpmodele at version 15.0004. CleanUp removes a function, the table tmpmodele_cde and a
 * trigger on tmpmodele, all with IF EXISTS. Conversion adds an index on no_classification, runs
 * the script V15.V15_00.tmpmodele_15_00.sql and then rewrites every row.
 */
using RepMetier;
using System.ComponentModel.DataAnnotations;
using System;
using Npgsql;
using VReport;
using System.ServiceProcess;
using System.Runtime;
using System.Security.Policy;
using RepCommon.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class tmpmodele_15_00 : ConversionTable
    {
        protected override string Table
        {
            get { return "tmpmodele"; }
        }

        protected override decimal Version
        {
            get
            {
                return 15.0004M;
            }
        }
        protected override bool DoTransaction()
        {
            return false;
        }
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION IF EXISTS getsnoclassificationsfull(bigint[]);");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS tmpmodele_cde;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER IF EXISTS trg_tmpmodele_sync_cde ON tmpmodele;");
        }
        /// <summary>
        /// The final update sets modele to itself with no WHERE clause. Each row is updated once,
        /// so row-level UPDATE triggers fire for every row. It must come after the script, and its
        /// cost grows with the row count.
        /// </summary>
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            //Index
            SQLExecuteNoError("CREATE INDEX IF NOT EXISTS ix_tmpmodele_no_classification ON tmpmodele (no_classification);");
            // la version
            ExecuteSQLScript(ConversionTraitment, @"V15.V15_00.tmpmodele_15_00.sql");
            // deuxième passe pour execution des triggers
            SQLExecute("update tmpmodele set modele = modele;");
        }
    }
}
