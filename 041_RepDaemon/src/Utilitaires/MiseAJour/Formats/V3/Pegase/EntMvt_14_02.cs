/*
 * Rebuilds three foreign keys. CleanUp drops them by name with IF EXISTS, and Conversion adds them
 * again under the same names: on entmvt.no_entech, on the self-link entmvt.no_entmvtclone and on
 * entcde.no_entcdeclone, as version 14.0204 of entmvt.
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
    class EntMvt_14_02 : ConversionTable
    {
        protected override string Table
        {
            get { return "entmvt"; }
        }

        protected override decimal Version
        {
            get
            {
                return 14.0204M;
            }
        }
        protected override bool DoTransaction()
        {
            return false;
        }
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE IF EXISTS entmvt  DROP CONSTRAINT IF EXISTS entmvt_no_entech_fkey;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE IF EXISTS entmvt DROP CONSTRAINT IF EXISTS entmvt_no_entmvtclone_fkey;");
            // This constraint belongs to entcde, not to the entmvt table that Table reports.
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE IF EXISTS entcde DROP CONSTRAINT IF EXISTS entcde_no_entcdeclone_fkey;");
        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // PostgreSQL refuses ADD CONSTRAINT when the table already has a constraint of that
            // name, so each add pairs with a drop in CleanUp. ALTER TABLE IF EXISTS turns a
            // missing table into a notice rather than an error.
            SQLExecuteNoError("ALTER TABLE IF EXISTS entmvt ADD CONSTRAINT entmvt_no_entech_fkey FOREIGN KEY (no_entech)  REFERENCES entech (no_entech) MATCH SIMPLE ON UPDATE CASCADE ON DELETE SET NULL;");
            // no_entmvtclone refers to another row of entmvt. Deleting that row sets the column to
            // null in the rows that point at it.
            SQLExecuteNoError("ALTER TABLE IF EXISTS entmvt ADD CONSTRAINT entmvt_no_entmvtclone_fkey FOREIGN KEY (no_entmvtclone) REFERENCES entmvt (no_entmvt) MATCH SIMPLE  ON UPDATE CASCADE ON DELETE SET NULL;");
            SQLExecuteNoError("ALTER TABLE IF EXISTS entcde ADD CONSTRAINT entcde_no_entcdeclone_fkey FOREIGN KEY(no_entcdeclone) REFERENCES entcde (no_entcde) MATCH SIMPLE ON UPDATE CASCADE ON DELETE SET NULL;");
        }
    }
}
