/*
 * Version 7.05400 of "modeecole" adds a modeecole flag to ligvte, facture and entvte, adds and
 * backfills a mandatory entvte.datecreate with an ientvte insert trigger, adds tva_intra,
 * code_naf, raisonsociale and siret columns to membre and facture, and drops code_ape. It then
 * runs the grandtotaleperiodeexercice script and extends the grand-total tables with gtr, _dv and
 * version columns, stamping version 6 on existing rows with triggers off.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;
using RepCommon;
using RepCommon.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class ModeEcole_7_05 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "modeecole";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 7.05400M;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // Cleanup removes the ientvte trigger before dropping entvte.datesaisie, then drops
            // the grandtotalperiodeexercice table.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER ientvte ON entvte;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE entvte DROP COLUMN datesaisie;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE grandtotalperiodeexercice");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // All three modeecole columns get the same boolean type and the default "false".
            SQLCreateColumn("ligvte", "modeecole", "boolean", "false", true, true);
            SQLCreateColumn("facture", "modeecole", "boolean", "false", true, true);
            SQLCreateColumn("entvte", "modeecole", "boolean", "false", true, true);
            
            // datecreate is created without a default and filled from date_vte where still null;
            // this backfill must come before the SET NOT NULL below, which would fail on any
            // remaining null.
            SQLCreateColumn("entvte", "datecreate", "date", null, false, true);
            SQLExecute("UPDATE entvte set datecreate = date_vte WHERE datecreate is null");
            // The script runs before CREATE TRIGGER, which executes the function ientvte() and
            // needs it to exist at that point.
            ExecuteSQLScript(ConversionTraitment, "V7.V7_05.Entvte_7_05.sql");
            SQLExecute("CREATE TRIGGER ientvte BEFORE INSERT ON entvte FOR EACH ROW EXECUTE PROCEDURE ientvte();");
            // NOT NULL is applied last, after the backfill and once the insert trigger is in
            // place.
            SQLExecute("ALTER TABLE entvte ALTER COLUMN datecreate SET NOT NULL");
            SQLCreateColumn("rev_entite", "date_exercice", "date", null, false, true);
            SQLCreateColumn("membre", "tva_intra", "character varying(100)", "", true, true);
            SQLCreateColumn("membre", "code_naf", "character varying(10)", "", true, true);
            SQLCreateColumn("membre", "raisonsociale", "character varying(50)", "", true, true);
            SQLCreateColumn("membre", "siret", "character varying(20)", "", true, true);
            SQLCreateColumn("facture", "ac_tva_intra", "character varying(100)", "", true, true);
            SQLCreateColumn("facture", "ac_code_naf", "character varying(10)", "", true, true);
            SQLCreateColumn("facture", "ac_siret", "character varying(20)", "", true, true);
            // code_ape is dropped from societe and rev_entite through SQLExecuteNoError, as is the
            // ligvtefacture foreign key further down.
            SQLExecuteNoError("ALTER TABLE societe DROP COLUMN code_ape;");
            SQLExecuteNoError("ALTER TABLE rev_entite DROP COLUMN code_ape;");
            // This script runs before any column is added to grandtotalperiodeexercice, and the
            // following calls need that table to exist.
            ExecuteSQLScript(ConversionTraitment, "V7.V7_05.grandtotaleperiodeexercice_7_5.sql");
            SQLCreateColumn("grandticket", "gtr", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("grandtotal", "gtr", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("grandtotalperiode", "gtr", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("grandtotalperiodeexercice", "gtr", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("grandtotalperiode", "montantpartaux_dv", "character varying", "", true, true);
            SQLCreateColumn("grandtotalperiodeexercice", "montantpartaux_dv", "character varying", "", true, true);
            SQLCreateColumn("grandtotalperiode", "gt_dv", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("grandtotalperiodeexercice", "gt_dv", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("grandtotalperiode", "gtp_dv", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("grandtotalperiodeexercice", "gtp_dv", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("grandtotalperiode", "gtr_dv", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("grandtotalperiodeexercice", "gtr_dv", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("grandtotalperiode", "signature_dv", "character varying", "", true, true);
            SQLCreateColumn("grandtotalperiodeexercice", "signature_dv", "character varying", "", true, true);
            // Rows whose signature_dv is still the empty default get the fixed literal '#\t#\t#',
            // with tab characters between the # signs.
            SQLExecuteNoError("UPDATE grandtotalperiode set signature_dv = '#\t#\t#' WHERE signature_dv = ''");
            SQLExecuteNoError("UPDATE grandtotalperiodeexercice set signature_dv = '#\t#\t#' WHERE signature_dv = ''");
            SQLExecuteNoError("ALTER TABLE ligvtefacture DROP CONSTRAINT ligvtefacture_fkey_facture;");

            // The version columns start at default 0 and are then set to 6 on every existing row
            // below.
            SQLCreateColumn("grandticket", "version", "integer", "0", true, true);
            SQLCreateColumn("grandtotal", "version", "integer", "0", true, true);
            SQLCreateColumn("grandtotalperiode", "version", "integer", "0", true, true);
            SQLCreateColumn("grandtotalperiodeexercice", "version", "integer", "0", true, true);

            // User triggers on the four grand-total tables are disabled so the version stamping
            // does not fire them.
            SQLExecute("ALTER TABLE grandticket DISABLE TRIGGER USER");
            SQLExecute("ALTER TABLE grandtotal DISABLE TRIGGER USER");
            SQLExecute("ALTER TABLE grandtotalperiode DISABLE TRIGGER USER");
            SQLExecute("ALTER TABLE grandtotalperiodeexercice DISABLE TRIGGER USER");
            // Each stamp uses SQLExecuteNoError, and the try/finally turns the triggers back on
            // whatever happens inside.
            try
            {
                SQLExecuteNoError("UPDATE grandticket SET version = 6;");
                SQLExecuteNoError("UPDATE grandtotal SET version = 6;");
                SQLExecuteNoError("UPDATE grandtotalperiode SET version = 6;");
                SQLExecuteNoError("UPDATE grandtotalperiodeexercice SET version = 6;");
            }
            finally
            {
                // The finally block re-enables all four triggers even if an update throws, so a
                // failed stamping does not leave them off.
                SQLExecute("ALTER TABLE grandticket ENABLE TRIGGER USER");
                SQLExecute("ALTER TABLE grandtotal ENABLE TRIGGER USER");
                SQLExecute("ALTER TABLE grandtotalperiode ENABLE TRIGGER USER");
                SQLExecute("ALTER TABLE grandtotalperiodeexercice ENABLE TRIGGER USER");
            }
        }
    }
}
