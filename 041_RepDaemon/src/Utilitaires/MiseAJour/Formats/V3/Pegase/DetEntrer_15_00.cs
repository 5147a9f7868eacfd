/*
 * Runs the SQL script V15.V15_00.DetEntrer_15_00.sql for the table reported as DetEntrer, at
 * version 15.0008. CleanUp does nothing and DoTransaction answers false.
 */
using RepMetier;
using System.ComponentModel.DataAnnotations;
using Npgsql;
using System;

using VReport;
using System.ServiceProcess;
using System.Runtime;
using System.Security.Policy;
using RepCommon.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class DetEntrer_15_00 : ConversionTable
    {
        protected override string Table
        {
            // Unlike the other steps, this name is returned in mixed case. PostgreSQL folds
            // unquoted identifiers to lower case.
            get { return "DetEntrer"; }
        }

        protected override decimal Version
        {
            get
            {
                return 15.0008M;
            }
        }
        protected override bool DoTransaction()
        {
            return false;
        }
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, @"V15.V15_00.DetEntrer_15_00.sql");
        }
    }
}
