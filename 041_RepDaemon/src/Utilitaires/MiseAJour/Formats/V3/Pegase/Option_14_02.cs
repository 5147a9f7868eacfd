/*
 * Runs the SQL script V14.V14_02.Option_14_02.sql as version 14.0200 of table option. The step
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
    class Option_14_02 : ConversionTable
    {
        protected override string Table
        {
            get { return "option"; }
        }

        protected override decimal Version
        {
            get
            {
                return 14.0200M;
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
            ExecuteSQLScript(ConversionTraitment, @"V14.V14_02.Option_14_02.sql");
        }
    }
}
