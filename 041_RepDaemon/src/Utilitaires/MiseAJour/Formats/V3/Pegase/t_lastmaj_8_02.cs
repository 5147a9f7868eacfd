/*
 * Adds a t_lastmaj timestamp column to thirteen tables and seeds it, then runs the script
 * V8.V8_02.t_lastmaj_8_02.sql, at version 8.05 without a transaction. Each column is created with
 * SQLCreateColumn and filled right after, so the script runs only once every column exists and has
 * been seeded. CleanUp removes the pmaj triggers on the same thirteen tables.
 */
using RepGestionBase;
using RepGestionSQL;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class t_lastmaj_8_02 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "t_lastmaj";
            }
        }
        protected override decimal Version
        {
            get
            {
                return 8.05m;
            }
        }
        protected override bool DoTransaction()
        {
            return false;
        }
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            // compterpassage and clidiffusionlien each have their own trigger name, unlike the
            // label tables below.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER pmajcompterpassage ON compterpassage;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER pmajclidiffusionlien ON clidiffusionlien;");

            // The same trigger name, pmajlibelle, is dropped from each of the nine label tables;
            // PostgreSQL names triggers per table, so each drop needs its own ON clause.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER pmajlibelle ON niveau1;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER pmajlibelle ON niveau2;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER pmajlibelle ON niveau3;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER pmajlibelle ON niveau4;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER pmajlibelle ON categorie1;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER pmajlibelle ON categorie2;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER pmajlibelle ON categorie3;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER pmajlibelle ON categorie4;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER pmajlibelle ON saison;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER pmajcritmod ON critmod;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER pmajmodele ON modele;");
        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;

            SQLCreateColumn("compterpassage", "t_lastmaj", "timestamp without time zone", null, false, true);
            // Only rows that are still null get filled, so rows that already carry a t_lastmaj
            // keep it when the step runs again; rows with a null t_lastmodif stay null.
            SQLExecuteNoError("UPDATE compterpassage set t_lastmaj = t_lastmodif WHERE t_lastmaj is null");

            SQLCreateColumn("clidiffusionlien", "t_lastmaj", "timestamp without time zone", null, false, true);
            // clidiffusionlien is seeded not from t_lastmodif but from the current UTC time,
            // formatted once. Every null row therefore gets the same timestamp, stored in a column
            // without time zone.
            SQLExecuteNoError(String.Format("UPDATE clidiffusionlien set t_lastmaj = '{0}' WHERE t_lastmaj is null", RepCommon.StringSQL.FormatSQLDateTime(DateTime.UtcNow))); ;

            // The niveau, categorie and saison tables follow the compterpassage pattern: create
            // the column, then copy t_lastmodif where t_lastmaj is null.
            SQLCreateColumn("niveau1", "t_lastmaj", "timestamp without time zone", null, false, true); // 06/11/2018
            SQLExecuteNoError("UPDATE niveau1 set t_lastmaj = t_lastmodif WHERE t_lastmaj is null");

            SQLCreateColumn("niveau2", "t_lastmaj", "timestamp without time zone", null, false, true);
            SQLExecuteNoError("UPDATE niveau2 set t_lastmaj = t_lastmodif WHERE t_lastmaj is null");

            SQLCreateColumn("niveau3", "t_lastmaj", "timestamp without time zone", null, false, true);
            SQLExecuteNoError("UPDATE niveau3 set t_lastmaj = t_lastmodif WHERE t_lastmaj is null");

            SQLCreateColumn("niveau4", "t_lastmaj", "timestamp without time zone", null, false, true);
            SQLExecuteNoError("UPDATE niveau4 set t_lastmaj = t_lastmodif WHERE t_lastmaj is null");

            SQLCreateColumn("categorie1", "t_lastmaj", "timestamp without time zone", null, false, true);
            SQLExecuteNoError("UPDATE categorie1 set t_lastmaj = t_lastmodif WHERE t_lastmaj is null");

            SQLCreateColumn("categorie2", "t_lastmaj", "timestamp without time zone", null, false, true);
            SQLExecuteNoError("UPDATE categorie2 set t_lastmaj = t_lastmodif WHERE t_lastmaj is null");

            SQLCreateColumn("categorie3", "t_lastmaj", "timestamp without time zone", null, false, true);
            SQLExecuteNoError("UPDATE categorie3 set t_lastmaj = t_lastmodif WHERE t_lastmaj is null");

            SQLCreateColumn("categorie4", "t_lastmaj", "timestamp without time zone", null, false, true);
            SQLExecuteNoError("UPDATE categorie4 set t_lastmaj = t_lastmodif WHERE t_lastmaj is null");

            SQLCreateColumn("saison", "t_lastmaj", "timestamp without time zone", null, false, true);
            SQLExecuteNoError("UPDATE saison set t_lastmaj = t_lastmodif WHERE t_lastmaj is null");

            // modele and critmod get the same treatment; their pmajmodele and pmajcritmod triggers
            // are among those that CleanUp drops.
            SQLCreateColumn("modele", "t_lastmaj", "timestamp without time zone", null, false, true);
            SQLExecuteNoError("UPDATE modele set t_lastmaj = t_lastmodif WHERE t_lastmaj is null");

            SQLCreateColumn("critmod", "t_lastmaj", "timestamp without time zone", null, false, true);
            SQLExecuteNoError("UPDATE critmod set t_lastmaj = t_lastmodif WHERE t_lastmaj is null");

            ExecuteSQLScript(ConversionTraitment, "V8.V8_02.t_lastmaj_8_02.sql");
        }
    }
}
