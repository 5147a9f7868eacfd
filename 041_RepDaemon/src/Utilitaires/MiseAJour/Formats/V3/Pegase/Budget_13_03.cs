/*
 * Drops table budget in CleanUp and runs the script V13.V13_02.budget_13_02.sql in Conversion, as
 * version 13.030 of budget. Because the drop uses IF EXISTS, a database without the table gives no
 * error.
 */
using RepMetier;
using System;
using System.ComponentModel.DataAnnotations;
using Npgsql;
using VReport;
using System.ServiceProcess;
using System.Runtime;
using System.Security.Policy;
using RepCommon.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Budget_13_03 : ConversionTable
    {
        protected override string Table
        {
            get { return "budget"; }
        }

        protected override decimal Version
        {
            get
            {
                return 13.030M;
            }
        }
        protected override bool DoTransaction()
        {
            return false;
        }
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS budget;");
        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The path is passed exactly as written. It names 13_02, while this step's Version is
            // 13.030.
            ExecuteSQLScript(ConversionTraitment, @"V13.V13_02.budget_13_02.sql");
        }
    }
}
