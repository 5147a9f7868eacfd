/*
 * Serves revision history for a fixed registry of five tracked tables, each pairing a query that
 * lists records with a query that returns one record's revisions. ListeTables reports each
 * registered key with its display name. ListeEnregistrement runs a table's listing query and turns
 * each row into an ID, a last-modified date, a display string and the remaining columns as
 * key/value pairs. ListeRevisions puts an escaped record id into the table's revision query and
 * compares each row with the one before it to report which columns changed. The static constructor
 * fills the registry, and the methods shown here only read it.
 */
using EmbeddedHttpServer.Core;
using EmbeddedHttpServer.Exceptions;
using RepGestionBase;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using TemplateObjet.API;
using WebServiceCore.API;

namespace RepDaemon.WebService2.CoreAPI {

    /// <summary>
    /// L'API Revision permet d'obtenir les modifications des données sensibles.
    /// </summary>
    [PHCAPIDoc("L'API Revision permet d'obtenir les modifications des données sensibles")]
    public class Revision : IPHCAPI {

        /// <summary>
        /// Holds one registered table. Nom is the display name that ListeTables returns.
        /// SQLPourListeEnregistrement must return the record id in column 0, the modification date
        /// in column 1 and the display string in column 2. SQLPourRev is a format string whose {0}
        /// receives the escaped record id; its column 0 must be the revision id and column 1 the
        /// revision date.
        /// </summary>
        private class TableRevisions {
            public string Nom;
            public string SQLPourListeEnregistrement;
            public string SQLPourRev;

            public TableRevisions(string nom, string sql, string rev) {
                Nom = nom;
                SQLPourListeEnregistrement = sql;
                SQLPourRev = rev;
            }
        }
        /// <summary>
        /// Keyed by the short code that callers pass as cle_table; Dictionary.Add throws on a
        /// repeated key, so every key added in the static constructor must be distinct.
        /// </summary>
        static Dictionary<string, TableRevisions> _TablesRevisions = new Dictionary<string, TableRevisions>();
        
        /// <summary>
        /// The revision queries select the revision id and date first and then rr.*, which returns
        /// those same columns again; ListeRevisions skips the names of columns 0 and 1 so these
        /// repeats never show up as changes. Each listing query uses a LEFT JOIN, so a record with
        /// no revision row still appears, with a NULL date.
        /// </summary>
        static Revision() {
            _TablesRevisions.Add("users", new TableRevisions("Utilisateurs", 
                $"SELECT u.no_profil, ru.date_modif, CONCAT(CONCAT(UPPER(u.no_profil), ' - '::varchar), u.utilisateur) as utilisateur, u.utilisateur as nom FROM profil AS u LEFT JOIN rev_user AS ru ON (ru.no_rev_user = u.no_rev_user)",
                "SELECT rr.no_rev_user, rr.date_modif, rr.* FROM rev_user AS rr WHERE rr.no_profil = '{0}' ORDER BY rr.date_modif ASC"));
            _TablesRevisions.Add("vendeurs", new TableRevisions("Vendeurs",
                $"SELECT u.no_vendeur, ru.date_modif, CONCAT(CONCAT(UPPER(u.code_vendeur), ' - '::varchar), u.nom) as vendeur, u.code_vendeur, u.nom as nom, u.prenom FROM vendeur AS u LEFT JOIN rev_user AS ru ON (ru.no_rev_user = u.no_rev_user)",
                "SELECT rr.no_rev_user, rr.date_modif, rr.* FROM rev_user AS rr WHERE rr.no_vendeur = '{0}' ORDER BY rr.date_modif ASC"));
            // Stores and companies both read their history from rev_entite, filtered by different
            // key columns.
            _TablesRevisions.Add("magasins", new TableRevisions("Magasins",
                $"SELECT r.no_magasin, rr.date_modif, CONCAT(CONCAT(UPPER(r.code_magasin), ' - '::varchar), r.nom), r.code_magasin, r.nom, r.ville, r.code_postal, r.t_nomsociete as nom_societe FROM magasin AS r LEFT JOIN rev_entite AS rr ON (rr.no_rev_entite = r.no_rev_entite)",
                "SELECT rr.no_rev_entite, rr.date_modif, rr.* FROM rev_entite AS rr WHERE rr.no_magasin = '{0}' ORDER BY rr.date_modif ASC"));
            // The filter rr.no_magasin IS NULL keeps only company-level revisions, so rows in
            // rev_entite that belong to one of the company's stores are excluded.
            _TablesRevisions.Add("societes", new TableRevisions("Sociétés",
                $"SELECT r.no_societe, rr.date_modif, r.nom, r.ville, r.code_postal, r.ordrecheque, r.siret, r.tva_intra, r.code_naf, EXTRACT(month from r.date_exercice) as moisfinexercice , r.formejuridique, r.capitalsocial, r.rcs, r.villedugreffe, r.rm  FROM societe AS r LEFT JOIN rev_entite AS rr ON (rr.no_rev_entite = r.no_rev_entite)",
                "SELECT rr.no_rev_entite, rr.date_modif, rr.* FROM rev_entite AS rr WHERE rr.no_societe = '{0}' AND rr.no_magasin IS NULL ORDER BY rr.date_modif ASC"));
            // The currency name comes from a second LEFT JOIN, so a payment mode with no currency
            // is still listed.
            _TablesRevisions.Add("regs", new TableRevisions("Modes de règlements",
                $"SELECT r.no_reglement, rr.date_modif, UPPER(r.type_reg), r.libelle, r.libellecourt, r.flag, d.nom AS libelledevise FROM reglement AS r LEFT JOIN rev_reglement AS rr ON (rr.no_rev_reglement = r.no_rev_reglement) LEFT JOIN monnaies AS d ON (d.no_monnaies = r.no_monnaies)",
                "SELECT rr.no_rev_reglement, rr.date_modif, rr.* FROM rev_reglement AS rr WHERE rr.no_reglement = '{0}' ORDER BY rr.date_modif ASC"));
        }

        /// <summary>
        /// Tables d'historique de révisions
        /// </summary>
        [Description("Table d'historique de révisions")]
        public class HistoriqueRevision {
            /// <summary>
            /// Clé de la table
            /// </summary>
            [Description("Clé de la table")]
            public string Cle;
            /// <summary>
            /// Description
            /// </summary>
            [Description("Description")]
            public string Description;

            /// <summary>
            /// Constructeur vide pour la sérialisation
            /// </summary>
            public HistoriqueRevision() { }

            /// <summary>
            /// Constructeur
            /// </summary>
            /// <param name="key"></param>
            /// <param name="desc"></param>
            public HistoriqueRevision(string key, string desc) {
                Cle = key;
                Description = desc;
            }
        }

        /// <summary>
        /// Retourne la liste des tables que l'on historise révision par révision
        /// </summary>
        [PHCAPI("ID")]
        [PHCAPIMethodDoc("Obtient la liste des tables dont la révision est suivie", null, "Liste des tables")]
        public static IEnumerable<HistoriqueRevision> ListeTables(ContexteReplicateur ctx, HttpResponse response) {
            // Builds one entry per registered key, pairing the key callers must pass back as
            // cle_table with the table's display name.
            List<HistoriqueRevision> results = new List<HistoriqueRevision>();
            foreach (var item in _TablesRevisions) {
                results.Add(new HistoriqueRevision(item.Key, item.Value.Nom));
            }
            return results;
        }

        /// <summary>
        /// Enregistrement d'une table historisée
        /// </summary>
        [Description("Enregistrement d'une table historisée")]
        public class DetailEnregistrement {
            /// <summary>
            /// ID unique de l'enregistrement
            /// </summary>
            [Description("Numéro unique d'enregistrement")]
            public string ID;
            /// <summary>
            /// Chaine à afficher pour décrire l'enregistrement
            /// </summary>
            [Description("Nom de l'enregistrement")]
            public string Nom;
            /// <summary>
            /// Date de la dernière modification
            /// </summary>
            [Description("Date de dernière modification")]
            public DateTime DerniereModification;
            /// <summary>
            /// Informations liés à l'enregistrement
            /// </summary>
            [Description("Informations révisées")]
            public List<Info> Informations = new List<Info>();

            /// <summary>
            /// Information d'un enregistrement d'une table historisée
            /// </summary>
            [Description("Information d'un enregistrement d'une table historisée")]
            public class Info {
                /// <summary>
                /// Clé de la valeur
                /// </summary>
                [Description("Clé")]
                public string cle;
                /// <summary>
                /// Valeur de l'enregistrement
                /// </summary>
                [Description("Valeur")]
                public string valeur;
            }
        }

        /// <summary>
        /// Obtient la liste des enregistrements d'une table en particulier
        /// </summary>
        [PHCAPI("ID")]
        [PHCAPIMethodDoc("Obtient la liste des enregistrements d'une table dont on garde l'historique de révision", null, "Liste des enregistrements")]
        public static IEnumerable<DetailEnregistrement> ListeEnregistrement(ContexteReplicateur ctx, HttpResponse response,
            [PHCAPIParamDoc("Clé de la table d'historique concernée")]string cle_table) {
            // An unknown key is rejected before any SQL runs.
            if (!_TablesRevisions.ContainsKey(cle_table)) {
                throw new ArgumentException("clé de table inconnu", "cle_table");
            }

            List<DetailEnregistrement> results = new List<DetailEnregistrement>();
            TableRevisions rev = _TablesRevisions[cle_table];

            // The rows are collected inside the callback passed to ctx.SQLReader, and the list is
            // returned after that call comes back.
            ctx.SQLReader(rev.SQLPourListeEnregistrement, (SQLDirectReader s, SQLReaderResult r) => {
                while (r.DataReader.Read()) {
                    DetailEnregistrement d = new DetailEnregistrement();
                    d.ID = r.DataReader.GetString(0);
                    // A NULL date comes from the LEFT JOIN when the record has no revision row
                    // yet; it is reported as DateTime.MinValue.
                    d.DerniereModification = r.DataReader.IsDBNull(1) ? DateTime.MinValue : r.DataReader.GetDateTime(1);
                    d.Nom = r.DataReader.GetString(2);

                    // Every column after the display string becomes an Info whose key is the
                    // column name. For vendeurs, for example, this yields code_vendeur, nom and
                    // prenom.
                    for (int i = 3; i < r.DataReader.FieldCount; i++) {
                        var info = new DetailEnregistrement.Info();
                        info.cle = r.DataReader.GetName(i);
                        info.valeur = r.DataReader.GetString(i);
                        d.Informations.Add(info);
                    }

                    results.Add(d);
                }
            });

            return results;
        }

        /// <summary>
        /// Revision
        /// </summary>
        [Description("Revision")]
        public class DetailRevision {
            /// <summary>
            /// Numéro de la révision
            /// </summary>
            [Description("Numéro unique de révision")]
            public long IdRevision;
            /// <summary>
            /// Date de la révision
            /// </summary>
            [Description("Date de la modification")]
            public DateTime Date;
            /// <summary>
            /// Valeurs modifiées
            /// </summary>
            [Description("Description de la modification")]
            public List<Modification> Modifications = new List<Modification>();
            public class Modification {
                public string champ;
                public string ancienne;
                public string nouvelle;
            }
        }
        /// <summary>
        /// Renvoi la liste des révisions pour une table et un enregistrement en particulier
        /// </summary>
        [PHCAPI("ID")]
        [PHCAPIMethodDoc("Obtient les révisions spécifiques à une table (clé) d'historique de révision et un enregistrement donné", null, "Liste des révisions")]
        public static IEnumerable<DetailRevision> ListeRevisions(ContexteReplicateur ctx, HttpResponse response,
            [PHCAPIParamDoc("Clé de la table d'historique concernée")] string cle_table, [PHCAPIParamDoc("Identifiant de l'enregistrement dont on souhaite obtenir les révisions")] string id_enregistrement,
            [PHCAPIParamDoc("Inverse l'ordre de sortie des révisions (par défaut, par date croissante)")] bool reversed = false) {
            if (!_TablesRevisions.ContainsKey(cle_table)) {
                throw new ArgumentException("clé de table inconnu", "cle_table");
            }
            
            List<DetailRevision> results = new List<DetailRevision>();
            TableRevisions rev = _TablesRevisions[cle_table];
            
            // The record id is escaped before string.Format places it inside the quoted '{0}' of
            // the revision query.
            ctx.SQLReader(string.Format(rev.SQLPourRev, FormatString.SqlEscape(id_enregistrement)), (SQLDirectReader s, SQLReaderResult r) => {
                // lastValues holds the previous row's raw values. It is null before the first row,
                // so on the first revision each non-empty column is reported as a change from "".
                object[] lastValues = null;
                HashSet<string> skipCols = null;

                while (r.DataReader.Read()) {
                    // The skip set is built once, from the first row: md5 and t_lastmodif, plus
                    // the names of columns 0 and 1. Because rr.* repeats the revision id and date,
                    // leaving them in would report those columns as changed on every revision.
                    if (skipCols == null) {
                        skipCols = new HashSet<string>();
                        skipCols.Add("md5");
                        skipCols.Add("t_lastmodif");
                        skipCols.Add(r.DataReader.GetName(0));
                        skipCols.Add(r.DataReader.GetName(1));
                    }

                    var d = new DetailRevision();
                    results.Add(d);

                    // Column 0 is read as Int64 and column 1 as a date, following the column order
                    // that SQLPourRev must keep.
                    d.IdRevision = r.DataReader.GetInt64(0);
                    d.Date = r.DataReader.GetDateTime(1);
                    
                    // Each value is compared as a string with the same column of the previous row.
                    // If nom goes from "Dupont" to "Durand", the result is a Modification with
                    // champ nom, ancienne Dupont and nouvelle Durand. A null from the previous row
                    // reads as "", matching the null-to-"" mapping below.
                    for (int i = 2; i < r.DataReader.FieldCount; i++) {
                        string v = r.DataReader.GetString(i);
                        if (v == null) {
                            v = "";
                        }

                        string vLast = (lastValues == null || lastValues[i] == null) ? "" : lastValues[i].ToString();
                        if (vLast != v) {
                            string colName = r.DataReader.GetName(i);
                            if (!skipCols.Contains(colName)) {
                                DetailRevision.Modification m = new DetailRevision.Modification();
                                m.champ = colName;
                                m.ancienne = vLast;
                                m.nouvelle = v;
                                d.Modifications.Add(m);
                            }
                        }
                    }

                    // When no reported column differs, for example when only skipped columns
                    // changed, a placeholder entry is added, so every revision carries at least
                    // one modification.
                    if (d.Modifications.Count == 0) {
                        DetailRevision.Modification m = new DetailRevision.Modification();
                        m.champ = "Contrôle fait";
                        m.ancienne = "";
                        m.nouvelle = "aucun changement de détecté";
                        d.Modifications.Add(m);
                    }

                    // The array is allocated once, with one slot per column. GetValues then
                    // overwrites it after the comparison, so the next row is compared with this
                    // one. Copying the values before comparing would compare each row with itself
                    // and report no changes.
                    if (lastValues == null) {
                        lastValues = new object[r.DataReader.FieldCount];
                    }
                    r.DataReader.GetValues(lastValues);
                }
            });

            // Reversing happens after all differences have been computed in ascending date order.
            // The old and new values therefore still refer to each revision's chronological
            // predecessor; only the output order is flipped.
            if (reversed) {
                results.Reverse();
            }

            return results;
        }
    }
}
