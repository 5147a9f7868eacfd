/*
 * Adds three btree indexes to table barrelien, on no_barreent, no_entcde and no_mvtmagasin,
 * although Table reports barreent. The step is version 15.0000.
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
    class barreent_15_00 : ConversionTable
    {
        protected override string Table
        {
            get { return "barreent"; }
        }

        protected override decimal Version
        {
            get
            {
                return 15.0000M;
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

            // IF NOT EXISTS makes a second run skip an index that is already there instead of
            // failing. ASC NULLS LAST is the btree default for an ascending key, and TABLESPACE
            // pg_default names the cluster's default tablespace explicitly. The same clauses apply
            // to all three indexes.
            SQLExecuteNoError(@"CREATE INDEX IF NOT EXISTS ix_barrelien_barreent_barreent
    ON barrelien USING btree
    (no_barreent ASC NULLS LAST)
    TABLESPACE pg_default;");

            SQLExecuteNoError(@"CREATE INDEX IF NOT EXISTS ix_barrelien_entcde_entcde
    ON barrelien USING btree
    (no_entcde ASC NULLS LAST)
    TABLESPACE pg_default;");

            SQLExecuteNoError(@"CREATE INDEX IF NOT EXISTS ix_barrelien_mvtmagasin_mvtmagasin
    ON barrelien USING btree
    (no_mvtmagasin ASC NULLS LAST)
    TABLESPACE pg_default;");

            
        }
    }
}
