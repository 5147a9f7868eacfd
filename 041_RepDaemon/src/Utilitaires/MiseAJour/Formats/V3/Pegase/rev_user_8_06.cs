/*
 * Adds tracking columns in the 8.0601 step. no_rev_profil (bigint) and heureutc (timestamp without
 * time zone) go on three line tables and three header tables, and heureutc also goes on facture.
 * The rev_user script runs after that.
 */
using System;
using RepCommon;
using RepGestionBase;
using Npgsql;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class rev_user_8_06 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "rev_user";
            }
        }

        // Conversion
        protected override decimal Version
        {

            get
            {
                return 8.0601M;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The line tables ligcde, ligmvt and mvtlig get the profile reference.
            this.SQLExecuteNoError("ALTER TABLE ligcde ADD COLUMN no_rev_profil bigint;");
            this.SQLExecuteNoError("ALTER TABLE ligmvt ADD COLUMN no_rev_profil bigint;");
            this.SQLExecuteNoError("ALTER TABLE mvtlig ADD COLUMN no_rev_profil bigint;");

            // The header tables entcde, entmvt and mvtmagasin get the same column.
            this.SQLExecuteNoError("ALTER TABLE entcde ADD COLUMN no_rev_profil bigint;");
            this.SQLExecuteNoError("ALTER TABLE entmvt ADD COLUMN no_rev_profil bigint;");
            this.SQLExecuteNoError("ALTER TABLE mvtmagasin ADD COLUMN no_rev_profil bigint;");

            // heureutc holds a moment with no zone attached, so readers must treat it as UTC by
            // convention.
            this.SQLExecuteNoError("ALTER TABLE ligcde ADD COLUMN heureutc timestamp without time zone;");
            this.SQLExecuteNoError("ALTER TABLE ligmvt ADD COLUMN heureutc timestamp without time zone;");
            this.SQLExecuteNoError("ALTER TABLE mvtlig ADD COLUMN heureutc timestamp without time zone;");

            this.SQLExecuteNoError("ALTER TABLE entcde ADD COLUMN heureutc timestamp without time zone;");
            this.SQLExecuteNoError("ALTER TABLE entmvt ADD COLUMN heureutc timestamp without time zone;");
            this.SQLExecuteNoError("ALTER TABLE mvtmagasin ADD COLUMN heureutc timestamp without time zone;");
            // facture gets heureutc only, with no no_rev_profil column.
            this.SQLExecuteNoError("ALTER TABLE facture ADD COLUMN heureutc timestamp without time zone;");

            // Runs after all thirteen column additions, so the script can rely on them; the false
            // argument is passed as in the other 8.06 steps.
            this.ExecuteSQLScript(ConversionTraitment, "V8.V8_06.rev_user_8_06.sql",false);
        }
    }
}
