/*
 * Drops trigger pmajclidiffusionlien in CleanUp and runs the script
 * V8.V8_06.clidiffusionlien_8_06.sql in Conversion. Version returns 9.0001 although the class name
 * ends in 8_06.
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
    class clidiffusionlien_8_06 : ConversionTable
    {
        protected override string Table
        {
            get { return "clidiffusionlien"; }
        }

        protected override decimal Version
        {
            get
            {
                return 9.0001M;
            }
        }
        protected override bool DoTransaction()
        {
            return false;
        }
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            // There is no IF EXISTS here, so PostgreSQL reports an error if the trigger is
            // missing. The drops in tmpmodele_15_00, by contrast, use IF EXISTS.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER pmajclidiffusionlien ON clidiffusionlien;");
        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The third argument is false, while dispotaille_9_00, mvtdet_8_06, pays_9_00 and
            // si_entcdecli_9_00 pass true.
            ExecuteSQLScript(ConversionTraitment, @"V8.V8_06.clidiffusionlien_8_06.sql", false);
        }
    }
}
