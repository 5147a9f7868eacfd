/*
 * Creates the grandtotalperiode table from a single SQL script and reports one unit of work.
 * CleanUp drops the table with CASCADE. Unlike the duplicata and facture steps, no schema reload
 * follows the script.
 */
using System;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class GrandTotalPeriode_5_16 : ConversionTable
    {
        protected override string Table { get { return "grandtotalperiode"; } }
        protected override decimal Version { get { return 5.16005m; } }

        protected override bool DoTransaction() { return false; }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE grandtotalperiode CASCADE;");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V5.V5_16.grandtotaleperiode_5_16.sql");
        }
    }
}
