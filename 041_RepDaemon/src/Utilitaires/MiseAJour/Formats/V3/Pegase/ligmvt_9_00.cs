/*
 * Creates five btree indexes, on no_ligmvtlien, no_ligcdelien, no_entech, no_entcdelien and
 * no_collection across ligmvt, ligcde, entcde and detvte, as version 9.003 of ligmvt.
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
    class ligmvt_9_00 : ConversionTable
    {
        protected override string Table
        {
            get { return "ligmvt"; }
        }

        protected override decimal Version
        {
            get
            {
                return 9.003M;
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
            // None of these statements has IF NOT EXISTS, so PostgreSQL raises an error for any
            // index name already present. ix_ligmvt_ligmvt_ligmvt and ix_ligcde_ligcde_ligcde are
            // also created by valorisation_9_00 at version 9.0007.
            SQLExecuteNoError("CREATE INDEX ix_ligmvt_ligmvt_ligmvt ON ligmvt USING btree (no_ligmvtlien ASC NULLS LAST);");

            SQLExecuteNoError("CREATE INDEX ix_ligcde_ligcde_ligcde ON ligcde USING btree (no_ligcdelien ASC NULLS LAST);");
            // Two indexes go on entcde: this one on no_entech, and the next on its own link column
            // no_entcdelien.
            SQLExecuteNoError("CREATE INDEX ix_entech_entcde_entcde ON entcde USING btree (no_entech ASC NULLS LAST);");
            SQLExecuteNoError("CREATE INDEX ix_entcde_entcde_entcde ON entcde USING btree (no_entcdelien ASC NULLS LAST);");

            SQLExecuteNoError("CREATE INDEX ix_collection_detvte_detvte ON detvte USING btree (no_collection ASC NULLS LAST);");

        }
    }
}
