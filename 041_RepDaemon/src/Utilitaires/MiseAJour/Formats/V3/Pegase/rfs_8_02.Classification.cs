/*
 * Replaces the rayon, famille and sous-famille hierarchy with a single classification tree. A
 * first script prepares the tables, then each level is read and turned into INSERT text. Rayons
 * become roots at id + 11000, familles become level-one nodes at id + 12000 under their rayon, and
 * sous-familles keep their own id as terminal nodes under their famille. The si_ tables are copied
 * into si_classification with the same offsets. All statements are collected and executed only
 * after every read, then a second script puts the new hierarchy in place.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RepCommon;
using RepGestionBase;
using Npgsql;
using TemplateObjet;
using IOLicence;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class rfs_8_02 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "rfs";
            }
        }

        // Conversion
        protected override decimal Version
        {

            get
            {
                return 8.0226M;
            }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        // Supression "classification" dans les objets métier avec gestion de "sous-famille" qui n'a plus de numéro classification
        // C'est le numéro de Sous-famille qui est utilisé comme numéro de classification dans le modèle.

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // Each drop goes through SQLExecuteCleanUp with the cleanup traitment. The two
            // classification tables go first with CASCADE, then the no_classification columns on
            // sous_famille, modele, cpt_liencomptarfs, detvte and si_transporteur.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE classification cascade;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE si_classification cascade");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE sous_famille DROP COLUMN no_classification;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE sous_famille DROP COLUMN protected;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE modele DROP COLUMN no_classification;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE cpt_liencomptarfs DROP COLUMN no_classification;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE detvte DROP COLUMN no_classification;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE si_transporteur DROP COLUMN no_classification;");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE gt_rfs_marque cascade");
            //Je suppose que dans certains cas les indexes ne sont pas supprimés avec la colonne
            SQLExecuteCleanUp(CleanUpTraitment, "DROP INDEX ix_famille_detplan_detplan;");
            // Second index drop, run after the gt_rfs_marque table is gone.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP INDEX ix_rayon_detplan_detplan;");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // On pré-crée les tables de hiérarchie avec ces colonnes supplémentaires
            this.ExecuteSQLScript(ConversionTraitment, "V8.V8_02.RFS_8_02.sql");

            // Holds every generated statement, so nothing is executed while a reader is still open
            // inside the SQLReader callbacks.
            List<string> Requetes = new List<string>();

            // Business context from the base class; every read and every collected statement goes
            // through it.
            ContexteReplicateur ctx = GetContexteMetier(ConversionTraitment);

            // D'abord on crée des classifications racines qui correspondent au rayon (comme avant, mais sous famille terminale)
            ctx.SQLReader(
                "SELECT no_rayon, code_rayon, hscode, libelle, quarantaine FROM rayon",
                (data) =>
                {
                    // Columns are read by position. i is advanced inside the argument list, which
                    // C# evaluates left to right.
                    int i = 0;
                    // Rayon 5 becomes classification 11005 with a null parent. protected is true
                    // only for row id 16384, read again at index 0 without moving i, so
                    // quarantaine is read from index 4.
                    Requetes.Add(String.Format("INSERT INTO  classification (no_classification, no_classificationlien, code, hscode, libelle, protected, quarantaine) VALUES({0}, null, {1}, {2}, '{3}', '{4}', {5})",
                        data.DataReader.GetInt64(i++) + 11000L,//i=0
                        GetValeur(data.DataReader.GetValue(i++)),//i=1
                        GetValeur(data.DataReader.GetValue(i++)),//i=2
                        RepCommon.StringSQL.AddSlash(data.DataReader.GetString(i++)),//i=3
                        data.DataReader.GetInt64(0) == 16384L,//i=0
                        data.DataReader.GetInt32(i++))//i=4
                    );
                }
            );

            // Ensuite on crée les famille comme des classifications non terminales de niveau 1
            ctx.SQLReader(
                "SELECT no_famille, no_rayon, code_famille,  hscode, libelle, quarantaine FROM famille",
                (data) =>
                {
                    // Fresh counter for each famille row.
                    int i = 0;
                    // Famille 7 in rayon 5 becomes 12007 with parent 11005, which matches the root
                    // built above. The code column is read with GetString and hscode with
                    // GetValue.
                    Requetes.Add(String.Format("INSERT INTO classification (no_classification, no_classificationlien, code, hscode, libelle, protected, quarantaine) VALUES({0}, {1}, {2}, {3}, '{4}', {5}, {6})",
                        data.DataReader.GetInt64(i++) + 12000L,//i=0
                        data.DataReader.GetInt64(i++) + 11000L,//i=1
                        GetValeur(data.DataReader.GetString(i++)),//i=2
                        GetValeur(data.DataReader.GetValue(i++)),//i=3
                        RepCommon.StringSQL.AddSlash(data.DataReader.GetString(i++)),//i=4
                        data.DataReader.GetInt64(0) == 16384L,//i=0
                        data.DataReader.GetInt32(i++))//i=5
                    );
                }
            );
            // Et enfin les sous-familles comme des classifications terminales de niveau 2
            ctx.SQLReader(
                "SELECT no_sous_famille, no_famille, code_sous_famille, hscode, libelle, no_grille_taille, no_groupe_taxe, no_etiquette, no_saison, quarantaine FROM sous_famille",
                (data) =>
                {
                    // Fresh counter for each sous-famille row.
                    int i = 0;
                    // Sous-famille 42 of famille 7 keeps id 42 under parent 12007 and is flagged
                    // terminal. libelle and the four reference columns go through GetValeur, which
                    // adds its own quotes or gives null. A second statement then points
                    // sous_famille.no_classification at the same id.
                    Requetes.Add(String.Format("INSERT INTO classification (no_classification, no_classificationlien, code, hscode, libelle, no_grille_taille, no_groupe_taxe, no_etiquette, no_saison, terminal, protected, quarantaine) VALUES({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, true, '{9}', {10})",
                        data.DataReader.GetValue(i++),//i=0
                        data.DataReader.GetInt64(i++) + 12000L,//i=1
                        GetValeur(data.DataReader.GetString(i++)),//i=2
                        GetValeur(data.DataReader.GetValue(i++)),//i=3

                        GetValeur(data.DataReader.GetString(i++)),//i=4
                        GetValeur(data.DataReader.GetValue(i++)),//i=5
                        GetValeur(data.DataReader.GetValue(i++)),//i=6
                        GetValeur(data.DataReader.GetValue(i++)),//i=7
                        GetValeur(data.DataReader.GetValue(i++)),//i=8
                        data.DataReader.GetInt64(0) == 16384L,//i=0
                        data.DataReader.GetInt32(i++))//i=9
                    );

                    // Puis on ajoute une referecence pour modèle tarif FSS (utilise Forme pour sortir le numéro de classification)
                    Requetes.Add(String.Format("UPDATE sous_famille SET no_classification = {0} WHERE no_sous_famille = {0}",
                        data.DataReader.GetValue(0)));

                }
            );

            // Génération données SI
            ctx.SQLReader(
                "SELECT no_si_rayon, no_si_site, no_rayon, no_sequencephoto, libelle, description, smart_url, summary, ordre FROM si_rayon",
                (data) =>
                {
                    // Fresh counter for each si_rayon row.
                    int i = 0;
                    // si_rayon rows take id + 11000 and point at rayon + 11000, so si_rayon 3 for
                    // rayon 5 becomes 11003 linked to 11005. Text fields are trimmed, then
                    // escaped, and GetString needs non-null values in them.
                    Requetes.Add(String.Format("INSERT INTO  si_classification (no_si_classification, no_si_site, no_classification, no_sequencephoto, libelle, description, smart_url, summary, ordre) VALUES({0}, {1}, {2}, {3}, '{4}', '{5}', '{6}', '{7}', {8})",
                        data.DataReader.GetInt64(i++) + 11000L,//i=0
                        data.DataReader.GetInt64(i++),//i=1
                        data.DataReader.GetInt64(i++) + 11000L,//i=2
                        GetValeur(data.DataReader.GetValue(i++)),//i=3
                        RepCommon.StringSQL.AddSlash(data.DataReader.GetString(i++).Trim()),//i=4
                        RepCommon.StringSQL.AddSlash(data.DataReader.GetString(i++).Trim()),//i=5
                        RepCommon.StringSQL.AddSlash(data.DataReader.GetString(i++).Trim()),//i=6
                        RepCommon.StringSQL.AddSlash(data.DataReader.GetString(i++).Trim()),//i=7
                        data.DataReader.GetInt32(i++))//i=8
                    );
                }
            );

            // Same copy for si_famille with the 12000 offset, so the links land on the famille
            // nodes built earlier.
            ctx.SQLReader(
                "SELECT no_si_famille, no_si_site, no_famille, no_sequencephoto, libelle, description, smart_url, summary, ordre FROM si_famille",
                (data) =>
                {
                    int i = 0;
                    Requetes.Add(String.Format("INSERT INTO  si_classification (no_si_classification, no_si_site, no_classification, no_sequencephoto, libelle, description, smart_url, summary, ordre) VALUES({0}, {1}, {2}, {3}, '{4}', '{5}', '{6}', '{7}', {8})",
                        data.DataReader.GetInt64(i++) + 12000L,//i=0
                        data.DataReader.GetInt64(i++),//i=1
                        data.DataReader.GetInt64(i++) + 12000L,//i=2
                        GetValeur(data.DataReader.GetValue(i++)),//i=3
                        RepCommon.StringSQL.AddSlash(data.DataReader.GetString(i++).Trim()),//i=4
                        RepCommon.StringSQL.AddSlash(data.DataReader.GetString(i++).Trim()),//i=5
                        RepCommon.StringSQL.AddSlash(data.DataReader.GetString(i++).Trim()),//i=6
                        RepCommon.StringSQL.AddSlash(data.DataReader.GetString(i++).Trim()),//i=7
                        data.DataReader.GetInt32(i++))//i=8
                    );
                }
            );

            // si_sous_famille ids and links stay unshifted, matching sous-familles that kept their
            // own numbers.
            ctx.SQLReader(
                "SELECT no_si_sous_famille, no_si_site, no_sous_famille, no_sequencephoto, libelle, description, smart_url, summary, ordre FROM si_sous_famille",
                (data) =>
                {
                    int i = 0;
                    Requetes.Add(String.Format(@"INSERT INTO  si_classification (no_si_classification, no_si_site, no_classification, no_sequencephoto, libelle, description, smart_url, summary, ordre) VALUES({0}, {1}, {2}, {3}, '{4}', '{5}', '{6}', '{7}', {8})",
                        data.DataReader.GetInt64(i++),//i=0
                        data.DataReader.GetInt64(i++),//i=1
                        data.DataReader.GetInt64(i++),//i=2
                        GetValeur(data.DataReader.GetValue(i++)),//i=3
                        RepCommon.StringSQL.AddSlash(data.DataReader.GetString(i++).Trim()),//i=4
                        RepCommon.StringSQL.AddSlash(data.DataReader.GetString(i++).Trim()),//i=5
                        RepCommon.StringSQL.AddSlash(data.DataReader.GetString(i++).Trim()),//i=6
                        RepCommon.StringSQL.AddSlash(data.DataReader.GetString(i++).Trim()),//i=7
                        data.DataReader.GetInt32(i++))//i=8
                    );
                }
            );

            // On lance les requetes
            foreach (string Requete in Requetes)
            {
                // Runs in list order: roots, then familles, then sous-familles with their updates,
                // then SI rows. Each parent and each referenced classification therefore exists
                // before it is used.
                ctx.SQLExecute(Requete);
            }

            // On met la nouvelle hierarchie à la place de l'ancienne (comme dans le cas d'un TLS)
            this.ExecuteSQLScript(ConversionTraitment, "V8.V8_02.RFS2_8_02.sql");
        }

        /// <summary>
        /// Formats a value as literal SQL text for the INSERTs above.
        /// </summary>
        private string GetValeur(Object v)
        {
            // NULL and DBNull both give the unquoted keyword null, for example for a missing
            // hscode.
            if (v == null || v is DBNull)
            {
                return "null";
            }
            // Other values are converted to text, escaped, trimmed and wrapped in quotes. The
            // number 3 becomes '3', which PostgreSQL casts to the column type, and ' AB ' becomes
            // 'AB'.
            return "'" + StringSQL.AddSlash(v.ToString()).Trim() + "'";
        }
    }
}
