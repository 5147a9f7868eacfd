/*
 * Extends facture and mvtdet with signature, heure, montantpartaux, version, n_ligne, ticket,
 * pvtttc, pvtht, t_code_tva, t_tva and the two ecotaxe columns. It widens facture.ac_raisonsociale
 * to 50 characters, runs the tvafacture and MvtDet scripts, and reloads the pool's schema last.
 * CleanUp drops the tvafacture table with CASCADE and then drops the facture and mvtdet columns
 * one statement at a time.
 */
using System;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Facture_5_16 : ConversionTable
    {
        protected override string Table { get { return "facture"; } }
        protected override decimal Version { get { return 5.16575m; } }

        protected override bool DoTransaction() { return false; }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // The table goes first with CASCADE, so views or constraints that depend on it are
            // removed before any column drop runs.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE tvafacture CASCADE;");

            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE facture DROP COLUMN montantpartaux;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE facture DROP COLUMN signature;");
            // heure is the only facture column dropped with CASCADE, so objects that depend on it
            // go with it instead of blocking the drop.
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE facture DROP COLUMN heure CASCADE;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE facture DROP COLUMN pvtttc;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE facture DROP COLUMN pvtht;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE mvtdet DROP COLUMN t_code_tva;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE mvtdet DROP COLUMN t_tva;");

            // These four columns, mvtdet code_tva and tva and facture t_pvttc and t_pvht, are not
            // created by any statement in Conversion itself.
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE mvtdet DROP COLUMN code_tva;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE mvtdet DROP COLUMN tva;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE facture DROP COLUMN t_pvttc;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE facture DROP COLUMN t_pvht;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE facture DROP COLUMN n_ligne;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE facture DROP COLUMN version;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE facture DROP COLUMN ticket;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE facture DROP COLUMN ecotaxeht;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE facture DROP COLUMN ecotaxettc;");

        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            SQLCreateColumn("facture", "signature", "character varying");
            SQLCreateColumn("facture", "heure", "timestamp without time zone");
            SQLCreateColumn("facture", "montantpartaux", "character varying");
            SQLCreateColumn("facture", "version", "bigint");
            SQLCreateColumn("facture", "n_ligne", "integer");

            // ticket is added with raw SQL and then given a default of 0. PostgreSQL applies that
            // default only to rows inserted later, so existing facture rows keep NULL in ticket.
            SQLExecuteNoError("ALTER TABLE facture ADD COLUMN ticket integer;");
            SQLExecuteNoError("ALTER TABLE facture ALTER COLUMN ticket SET DEFAULT 0;");
            SQLExecuteNoError("ALTER TABLE facture ALTER COLUMN ac_raisonsociale TYPE character varying(50);");

            SQLCreateColumn("facture", "pvtttc", "numeric(12,4)");
            SQLCreateColumn("facture", "pvtht", "numeric(12,4)");
            SQLCreateColumn("mvtdet", "t_code_tva", "integer");
            SQLCreateColumn("mvtdet", "t_tva", "numeric(12,4)");
            SQLCreateColumn("facture", "ecotaxeht", "numeric(12,4)");
            SQLCreateColumn("facture", "ecotaxettc", "numeric(12,4)");

            // Both scripts run after every column add above. The reload comes after them, so it
            // sees the new columns and whatever the scripts create.
            ExecuteSQLScript(ConversionTraitment, "V5.V5_16.tvafacture_5_16.sql");
            ExecuteSQLScript(ConversionTraitment, "V5.V5_16.MvtDet_5_16.sql");

            _RepDaemon.SqlPool.ReloadSchema(_SqlConnection);
        }
    }
}
