/*
 * Adds a partial btree index on bon.transac_guid, as version 15.0012 of bon. Because of IF NOT
 * EXISTS, the step can run again without error.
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
    class bon_15_00 : ConversionTable
    {
        protected override string Table
        {
            get { return "bon"; }
        }

        protected override decimal Version
        {
            get
            {
                return 15.0012M;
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
            // WHERE transac_guid IS NOT NULL leaves rows without a guid out of the index. A lookup
            // such as transac_guid = 'x' implies not null, so the planner can use the index; an IS
            // NULL search cannot.
            SQLExecuteNoError(@"CREATE INDEX IF NOT EXISTS ix_bon_transac_guid
    ON bon USING btree
    (transac_guid ASC NULLS LAST)
    TABLESPACE pg_default
    WHERE transac_guid IS NOT NULL;");
        }
    }
}
