/*
 * Builds the duplicata table from a SQL script and then reloads the shared pool's schema from the
 * current connection. CleanUp drops the table with CASCADE, which also removes the objects that
 * depend on it.
 */
using System;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Duplicata_5_16 : ConversionTable
    {
        protected override string Table { get { return "duplicata"; } }
        protected override decimal Version { get { return 5.16911m; } }
        protected override bool DoTransaction() { return false; }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE duplicata CASCADE;");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V5.V5_16.duplicata_5_16.sql");
            // Placed after the script, so the reload reads a schema that already contains the new
            // table.
            _RepDaemon.SqlPool.ReloadSchema(_SqlConnection);
        }
    }
}
