/*
 * Runs the SQL script V14.V14_00.Ligmvt_14_00.sql as version 14.0020 of table ligmvt. The step
 * makes no schema change of its own and has nothing to clean up; DoTransaction answers false.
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
    class Ligmvt_14_00 : ConversionTable
    {
        protected override string Table
        {
            get { return "ligmvt"; }
        }

        protected override decimal Version
        {
            get
            {
                return 14.0020M;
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
            ExecuteSQLScript(ConversionTraitment, @"V14.V14_00.Ligmvt_14_00.sql");
        }
    }
}
