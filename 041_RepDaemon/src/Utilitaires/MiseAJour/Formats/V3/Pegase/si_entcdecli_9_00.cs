/*
 * Runs the script V8.V8_06.si_entcdecli_9_00.sql, passing true, for the step whose Table is
 * si_detcdecli at version 9.0007. The step has nothing to clean up.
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
    class si_entcdecli_9_00 : ConversionTable
    {
        protected override string Table
        {
            // The returned name is si_detcdecli, not the si_entcdecli of the class name.
            get { return "si_detcdecli"; }
        }

        protected override decimal Version
        {
            get
            {
                return 9.0007M;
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
            ExecuteSQLScript(ConversionTraitment, @"V8.V8_06.si_entcdecli_9_00.sql", true);
        }
    }
}
