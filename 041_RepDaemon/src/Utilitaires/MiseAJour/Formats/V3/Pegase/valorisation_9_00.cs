/*
 * Runs the script V8.V8_06.valorisation_9_00.sql, then gives ligcde and ligmvt each a bigint
 * column that points at another row of the same table, with a foreign key and an index. CleanUp
 * drops valorisation and valorisationlien with CASCADE. The step is version 9.0007.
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
    class valorisation_9_00 : ConversionTable
    {
        protected override string Table
        {
            get { return "valorisation"; }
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
            // CASCADE also drops objects that depend on the table, such as views and foreign keys
            // in other tables that reference it. Without IF EXISTS, a missing table raises an
            // error.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE valorisation cascade;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE valorisationlien cascade;");
        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, @"V8.V8_06.valorisation_9_00.sql", false);

            // les colonnes
            SQLCreateColumn("ligcde", "no_ligcdelien", "bigint", null, false, true);
            SQLCreateColumn("ligmvt", "no_ligmvtlien", "bigint", null, false, true);

            // on recréée le chainages
            SQLExecuteNoError("ALTER TABLE ligmvt  ADD CONSTRAINT ligmvt_no_ligmvtlien_fkey FOREIGN KEY(no_ligmvtlien)" +
                            "  REFERENCES ligmvt(no_ligmvt) MATCH SIMPLE ON UPDATE CASCADE ON DELETE SET NULL");

            // The ligcde constraint is named ligmvt_no_ligcdelien_fkey. Deleting a line sets the
            // link to null in the lines that point at it.
            SQLExecuteNoError("ALTER TABLE ligcde  ADD CONSTRAINT ligmvt_no_ligcdelien_fkey FOREIGN KEY(no_ligcdelien)" +
                            "  REFERENCES ligcde(no_ligcde) MATCH SIMPLE ON UPDATE CASCADE ON DELETE SET NULL");

            // ligmvt_9_00 creates these two index names again at version 9.003.
            SQLExecuteNoError("CREATE INDEX ix_ligmvt_ligmvt_ligmvt ON ligmvt USING btree (no_ligmvtlien ASC NULLS LAST);");
            SQLExecuteNoError("CREATE INDEX ix_ligcde_ligcde_ligcde ON ligcde USING btree (no_ligcdelien ASC NULLS LAST);");
        }
    }
}
