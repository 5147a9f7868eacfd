/*
 * Adds the boolean column majpv to entmvt, runs the script V8.V8_06.mvtdet_8_06.sql, then drops
 * three materialized views. The step reports version 9.007 of table mvtdet.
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
    class mvtdet_8_06 : ConversionTable
    {
        protected override string Table
        {
            get { return "mvtdet"; }
        }

        protected override decimal Version
        {
            get
            {
                return 9.007M;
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
            SQLCreateColumn("entmvt", "majpv", "boolean", null, false, true);

            ExecuteSQLScript(ConversionTraitment, @"V8.V8_06.mvtdet_8_06.sql", true);

            // The drops come after the script and have no IF EXISTS, so PostgreSQL raises an error
            // for a view that is already gone. Only the third name is qualified with schema
            // public; the first two resolve through search_path.
            SQLExecuteNoError("DROP MATERIALIZED VIEW polarisp_compterpassage;");
            SQLExecuteNoError("DROP MATERIALIZED VIEW polarisp_reglement;");
            SQLExecuteNoError("DROP MATERIALIZED VIEW public.polarisp_vente;");
        }
    }
}
