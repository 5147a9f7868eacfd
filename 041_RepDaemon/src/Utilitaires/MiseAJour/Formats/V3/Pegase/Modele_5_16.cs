/*
 * Adds columns to modele, detvte, ligvte and modreg, sets defaults on most of them, and runs the
 * tvavte script. It then adds unite and tailleenvente to libelleproduit, fills both on every
 * existing row, and builds a unique index over libelle and the two new columns. Each column is
 * created before any statement that refers to it, and the row update comes before the index.
 * CleanUp drops tvavte and libelleproduit with CASCADE, the added columns, the index, the modreg
 * foreign key and index, three md5 unique constraints and three trigger-and-function pairs.
 */
using System;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Modele_5_16 : ConversionTable
    {
        protected override string Table { get { return "modele"; } }
        protected override decimal Version { get { return 5.16107m; } }

        protected override bool DoTransaction() { return false; }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // Both tables go first with CASCADE. In PostgreSQL this also drops the views and
            // foreign keys that depend on them.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE tvavte CASCADE;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE libelleproduit CASCADE;");

            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE detvte DROP COLUMN no_libelleproduit;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE detvte DROP COLUMN pvuht;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE detvte DROP COLUMN pvtht;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE detvte DROP COLUMN tva;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE detvte DROP COLUMN ecotaxe;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE ligvte DROP COLUMN ticket;");


            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE detvte DROP COLUMN ecotaxeht;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE detvte DROP COLUMN ecotaxettc;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE detvte DROP COLUMN code_tva;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE modele DROP COLUMN ecotaxeht;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE detvte DROP COLUMN pvtttc;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE detvte DROP COLUMN remiseht;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE detvte DROP COLUMN code_ligne;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE detvte DROP COLUMN remiseartttc;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE detvte DROP COLUMN remiseartht;");

            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE ligvte DROP COLUMN n_ligne;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE ligvte DROP COLUMN pvtttc;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE ligvte DROP COLUMN pvtht;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE ligvte DROP COLUMN exterieur;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE ligvte DROP COLUMN version;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE ligvte DROP COLUMN signature;");

            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE libelleproduit DROP COLUMN unite;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE libelleproduit DROP COLUMN tailleenvente;");
            // k_produit_libelle is the unique index that Conversion builds last, over libelle,
            // unite and tailleenvente.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP INDEX k_produit_libelle;");

            // The modreg index and the foreign key on no_monnaies are removed before the taux and
            // no_monnaies columns that Conversion adds.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP INDEX ix_monnaies_modreg_modreg;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE modreg DROP CONSTRAINT modreg_no_monnaies_fkey;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE modreg DROP COLUMN taux;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE modreg DROP COLUMN no_monnaies;");

            // Conversion does not create these md5 unique constraints on the rev_ tables; cleanup
            // removes them anyway.
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE rev_user DROP CONSTRAINT rev_user_md5_key;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE rev_entite DROP CONSTRAINT rev_entite_md5_key;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE rev_reglement DROP CONSTRAINT rev_reglement_md5_key;");

            // Each trigger is dropped before its function, because PostgreSQL refuses to drop a
            // function that a trigger still uses unless CASCADE is given.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER iligvte ON ligvte;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION iligvte();");

            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER ientvte ON entvte;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION ientvte();");

            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER dateentvte ON entvte;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION dateentvte();");

            // The ligvte ecotaxe columns are dropped last, after the triggers on ligvte and entvte
            // are gone.
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE ligvte DROP COLUMN ecotaxeht;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE ligvte DROP COLUMN ecotaxettc;");

        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // Each numeric(12,4) column allows 8 integer digits and 4 decimals, so 99,999,999.9999
            // is the largest value any of them accepts.
            SQLCreateColumn("modele", "ecotaxeht", "numeric(12,4)");
            SQLCreateColumn("detvte", "ecotaxeht", "numeric(12,4)");
            SQLCreateColumn("detvte", "ecotaxettc", "numeric(12,4)");
            SQLCreateColumn("detvte", "pvtttc", "numeric(12,4)");
            SQLCreateColumn("detvte", "remiseht", "numeric(12,4)");
            SQLCreateColumn("detvte", "remiseartttc", "numeric(12,4)");
            SQLCreateColumn("detvte", "remiseartht", "numeric(12,4)");
            // ticket is added with raw SQL and then given default 0. PostgreSQL applies that
            // default only to later inserts, so rows already in ligvte keep NULL.
            SQLExecuteNoError("ALTER TABLE ligvte ADD COLUMN ticket integer;");
            SQLExecuteNoError("ALTER TABLE ligvte ALTER COLUMN ticket SET DEFAULT 0;");

            SQLCreateColumn("detvte", "pvuht", "numeric(12,4)");
            SQLCreateColumn("detvte", "pvtht", "numeric(12,4)");
            SQLCreateColumn("detvte", "tva", "numeric(12,4)");
            SQLCreateColumn("detvte", "code_tva", "integer");
            SQLCreateColumn("detvte", "code_ligne", "integer");


            SQLCreateColumn("ligvte", "n_ligne", "integer");
            SQLCreateColumn("ligvte", "pvtttc", "numeric(12,4)");
            SQLCreateColumn("ligvte", "pvtht", "numeric(12,4)");
            SQLCreateColumn("ligvte", "exterieur", "boolean");
            SQLCreateColumn("ligvte", "version", "bigint");
            SQLCreateColumn("ligvte", "signature", "character varying");
            // No default is set later for no_carte_compte or soldepoint, so both stay NULL on
            // every row until something writes them.
            SQLCreateColumn("ligvte", "no_carte_compte", "bigint");
            SQLCreateColumn("ligvte", "soldepoint", "integer");
            SQLCreateColumn("ligvte", "ecotaxeht", "numeric(12,4)");
            SQLCreateColumn("ligvte", "ecotaxettc", "numeric(12,4)");

            SQLCreateColumn("modreg", "taux", "numeric(12,4)");
            SQLCreateColumn("modreg", "no_monnaies", "bigint");
            // annulation follows the same pattern as ticket: the default false covers only rows
            // inserted after this point.
            SQLExecuteNoError("ALTER TABLE ligvte ADD COLUMN annulation boolean;");
            SQLExecuteNoError("ALTER TABLE ligvte ALTER COLUMN annulation SET DEFAULT false;");
            
            // These defaults run after every column above has been created. Moving them earlier
            // would make them alter columns that do not exist yet.
            SQLExecute("ALTER TABLE detvte ALTER COLUMN ecotaxeht SET DEFAULT 0;");
            SQLExecute("ALTER TABLE detvte ALTER COLUMN ecotaxettc SET DEFAULT 0;");
            SQLExecute("ALTER TABLE detvte ALTER COLUMN pvtttc SET DEFAULT 0;");
            SQLExecute("ALTER TABLE detvte ALTER COLUMN pvtht SET DEFAULT 0;");
            SQLExecute("ALTER TABLE detvte ALTER COLUMN remiseht SET DEFAULT 0;");
           
            SQLExecute("ALTER TABLE ligvte ALTER COLUMN n_ligne SET DEFAULT 0;");
            SQLExecute("ALTER TABLE ligvte ALTER COLUMN pvtht SET DEFAULT 0;");
            SQLExecute("ALTER TABLE ligvte ALTER COLUMN pvtttc SET DEFAULT 0;");
            // exterieur is the only default here set to true; every other default in this block is
            // 0.
            SQLExecute("ALTER TABLE ligvte ALTER COLUMN exterieur SET DEFAULT true;");

            // The tvavte script runs after all ligvte, detvte and modreg changes and before
            // libelleproduit is touched.
            ExecuteSQLScript(ConversionTraitment, "V5.V5_16.tvavte_5_16.sql");

            SQLCreateColumn("libelleproduit", "unite", "integer");
            SQLCreateColumn("libelleproduit", "tailleenvente", "integer");
            // SET DEFAULT covers only future inserts. The UPDATE below is what fills unite and
            // tailleenvente on the rows already present.
            SQLExecute("ALTER TABLE libelleproduit ALTER COLUMN unite SET DEFAULT 0;");
            SQLExecute("ALTER TABLE libelleproduit ALTER COLUMN tailleenvente SET DEFAULT 1;");
            // Every row ends with unite 0 and tailleenvente 1, so the unique index succeeds only
            // if libelle alone has no duplicates. For example, two rows with libelle 'X' both
            // become ('X', 0, 1), and the CREATE fails.
            SQLExecute("UPDATE libelleproduit SET unite = 0 , tailleenvente = 1;");
            // Built after the UPDATE, so each row already carries its final unite and
            // tailleenvente values when uniqueness is checked.
            SQLExecute("CREATE UNIQUE INDEX k_produit_libelle \r\n                  ON libelleproduit\r\n                  USING btree\r\n                  (libelle, unite, tailleenvente)");
        }
    }
}
