/*
 * Exposes stock operations as static web API methods: reading stock by article number, by barcode
 * or by modification date, and creating adjustment and transfer movements. Each method gets a
 * ContexteMetier and runs hand-built SQL through its SQLReader, either as a single-value query or
 * with a callback run once per returned row. An article can be given by internal number or by
 * barcode; barcodes are trimmed, stripped of leading zeros and have single quotes doubled before
 * they go into SQL. Reads clamp negative stock to zero and can fold per-store rows into one row
 * per barcode through _Agregeas. Writes first turn store codes into store numbers, group the
 * requested quantities by model and size, and pass those groups to MetierEntrer or MetierMvt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WebServiceCore.API;
using RepGestionBase;
using LoadResources;
using RepCommon;
using RepGestionSQL;
using norteRo.Metier.Mouvement;
using System.ComponentModel;

namespace RepDaemon.WebService2.CoreAPI
{
    /// <summary>
    /// All endpoints are static and keep no state between calls; each one works only through the
    /// ContexteMetier it receives.
    /// </summary>
    [PHCAPIDoc("L'API Stock permet de gérer la consultation et les mouvements de stocks.")]
    public class Stock : IPHCAPI
    {
        /// <summary>
        /// One adjustment entry. When IDArticle is set, Ean is ignored. PostAjustement skips an
        /// entry that has neither an IDArticle nor a non-blank Ean, and raises no error.
        /// </summary>
        [Description("Article à mouvementer")]
        public class MouvArticle
        {
            [Description("Numéro de l'article (optionnel si l'EAN est fourni)")]
            public Nullable<long> IDArticle;
            [Description("Code barre de l'article (optionnel si l'IDArticle est fourni)")]
            public string Ean;
            /// <summary>
            /// Added as given to the running total for its model and size, so a negative value
            /// lowers the adjustment and two entries for the same size add up.
            /// </summary>
            [Description("Quantité à transférer doit être différente de zéro")]
            public int Qte;
        }

        /// <summary>
        /// Uses the same lookup rules as MouvArticle: IDArticle wins over Ean, and _PutTransfert
        /// skips an entry that has neither.
        /// </summary>
        [Description("Article à transférer")]
        public class TransfertArticle
        {
            [Description("Numéro de l'article (optionnel si l'EAN est fourni)")]
            public Nullable<long> IDArticle;
            [Description("Code barre de l'article (optionnel si l'IDArticle est fourni)")]
            public string Ean;
            [Description("Quantité à transférer doit être supérieur à zéro")]
            public int Qte;
        }

        /// <summary>
        /// Result row of the multi-article readers. stock is clamped to zero on each row. After
        /// _Agregeas, code_magasin and IDArticle are null and stock is the sum over all rows that
        /// share the EAN.
        /// </summary>
        [Description("Information sur le stock d'un article pour un magasin")]
        public class StockArticle
        {
            [Description("Valeur du stock")]
            public int stock;
            [Description("Code du magasin (Null pour tout le stock)")]
            public Nullable<int> code_magasin;
            [Description("Numéro de l'article (SKU réel aux site) (Null pour tout le stock)")]
            public Nullable<long> IDArticle;
            [Description("un code barre ou Gencod de l'article valide")]
            public string EAN;
        }

        /// <summary>
        /// Right required by every exposed method in this class, including the ones that create
        /// adjustments and transfers.
        /// </summary>
        private const string LectureRights = "droit:Connected";

        [PHCAPI(LectureRights, null, true)]
        [PHCAPIMethodDoc("Créer un ajutement sur erreur AE", null, "Liste des codes des mouvements créés.")]
        public static List<long> PostAjustement(ContexteMetier ContexteMetier,
            [PHCAPIParamDoc("Code du magasin")] int CodeMagasin,
            [PHCAPIParamDoc("Liste des articles à mouvementer en XML ou en JSON")] MouvArticle[] MouvArticles,
            [PHCAPIParamDoc("Libellé du mouvement")] string Libelle = ""
            )
        {
            // Everything inside runs under the API log scope. Any exception, including the
            // unknown-store one below, is logged through the parent log and then rethrown to the
            // caller.
            using (var log = ContexteMetier.UseLog("API"))
            {
                try
                {
                    List<long> lstNo = new List<long>();
                    // Turns the caller's store code into the internal store number. A null result
                    // means no store has that code, which leads to the exception in the else
                    // branch.
                    Nullable<long> no_magasin = (Nullable<long>)ContexteMetier.SQLReader(String.Format("SELECT no_magasin FROM magasin WHERE code_magasin = {0}", CodeMagasin));
                    if (no_magasin != null)
                    {
                        // Nested map of model number to size number to summed quantity, the shape
                        // ImportAEParDIC takes. Example: two entries for model 12, size 3, with
                        // Qte 2 and -1 leave dicMvt[12][3] = 1.
                        Dictionary<long, Dictionary<long, int>> dicMvt = new Dictionary<long, Dictionary<long, int>>();

                        foreach(var ent in MouvArticles)
                        {
                            string sql = "";
                            // An IDArticle takes priority; the barcode path is used only when no
                            // id is given.
                            if (ent.IDArticle != null)
                            {
                                sql = String.Format(@"SELECT no_critmod, lt.no_libtaille, lt.ordre 
                                            FROM article
                                            LEFT JOIN libtaille AS lt USING(no_libtaille)
                                            WHERE no_article = {0}", ent.IDArticle); 
                            } 
                            else if( ent.Ean != null && ent.Ean.Trim() != "" )
                            {
                                // Barcode lookup. The value is trimmed, leading zeros are removed
                                // and quotes are doubled, so 00123 matches code 123. limit 1 keeps
                                // a single article when several share the code.
                                sql = String.Format(@"SELECT a.no_critmod, lt.no_libtaille, lt.ordre 
                                            FROM article as a
                                            LEFT JOIN libtaille AS lt USING(no_libtaille)
                                            LEFT JOIN critcode as cc ON(a.no_critmod = cc.no_critmod and cc.no_libtaille = a.no_libtaille) 
                                            LEFT JOIN code USING(no_code)
                                            WHERE code = '{0}' AND {1} limit 1", ent.Ean.Trim().TrimStart('0').Replace("'", "''"), ConditionCode.RetourWhereArticle("code"));
                            }
                            else
                            {
                                // Entries without any identifier add nothing to the map.
                                continue;
                            }
                            // The callback runs once per returned row. An unknown article returns
                            // no row, so it is ignored instead of failing the call.
                            ContexteMetier.SQLReader(sql, (data) => {
                                long no_critmod = data.DataReader.GetInt64(0);
                                long no_libtaille = data.DataReader.GetInt64(1);

                                if (!dicMvt.ContainsKey(no_critmod))
                                    dicMvt.Add(no_critmod, new Dictionary<long, int>());
                                if (!dicMvt[no_critmod].ContainsKey(no_libtaille))
                                    dicMvt[no_critmod].Add(no_libtaille, 0);
                                dicMvt[no_critmod][no_libtaille] += ent.Qte;
                            });
                        }

                        // Passes the whole map, the store number and the label to ImportAEParDIC
                        // in one call. The header numbers it reports are what this method returns.
                        MetierEntrer entreprise = MetierEntrer.ImportAEParDIC(ContexteMetier, no_magasin.Value, dicMvt, Libelle);
                        lstNo.AddRange( entreprise.GetNoEntetes() );
                    }
                    else
                    {
                        throw new Exception(String.Format("le magasin code {0} est introuvable", CodeMagasin));
                    }
                    return lstNo;
                }catch(Exception ex)
                {
                    log.ParentLog.Error(ex);
                    throw ex;
                }
            }
        }

        [PHCAPI(LectureRights, null, true)]
        [PHCAPIMethodDoc("Retourne le stock d'une référence", null,
            "Stock<br/>retour toujours zéro, si l'article est inconnue ou si le stock est négatif")]
        public static int GetStockIDArticle(ContexteMetier ContexteMetier,
            [PHCAPIParamDoc("Numéro de l'article unique de Polaris (SKU réel aux site)")] long IDArticle,
            [PHCAPIParamDoc("retourne le stock moins les réservations clients (Positionner cette variable à vrai pour le stock des sites internet)")] bool StockNET = false)
        {
            // Reads the article's stock as one value, or stock minus qrev when StockNET is set,
            // cast to int in SQL. An unknown article gives null.
            Nullable<int> stock_result = (Nullable<int>)ContexteMetier.SQLReader(
                String.Format(@"SELECT {1}::int FROM article WHERE no_article = {0}", IDArticle, StockNET ? "(stock - qrev)" : "stock") );

            // Null and non-positive values both map to 0. Example: stock 5 with qrev 7 and
            // StockNET set gives -2, which is returned as 0.
            if (stock_result != null && stock_result.Value > 0)
            {
                return stock_result.Value;
            } else
            {
                return 0;
            }
        }

        [PHCAPI(LectureRights, null, true)]
        [PHCAPIMethodDoc("Retourne le stock d'une référence", null,
            "Stock<br/>retour toujours zéro, si l'article est inconnue ou si le stock est négatif")]
        public static int GetStockEan(ContexteMetier ContexteMetier,
            [PHCAPIParamDoc("Code barres article (Le SKU est le \"code barre d'une taille\")")] string Ean,
            [PHCAPIParamDoc("numéro du magasin ou null pour tout le stock de tous les magasins")] Nullable<int> CodeMagasin = default(Nullable<int> ),
            [PHCAPIParamDoc("retourne le stock moins les réservations clients (Positionner cette variable à vrai pour le stock des sites internet)")] bool StockNET = false )
        {
            // Sums the stock of every article row whose code matches, across all stores unless
            // CodeMagasin narrows it to one. The sum is taken before clamping, so store A at 4 and
            // store B at -1 give 3, not the 4 that a per-store clamp would give.
            Nullable<int> stock_result = (Nullable<int>)ContexteMetier.SQLReader(String.Format(@"SELECT SUM({3})::int 
                    FROM article 
                    LEFT JOIN magasin USING(no_magasin)
                    LEFT JOIN critcode ON(article.no_critmod = critcode.no_critmod and article.no_libtaille = critcode.no_libtaille) 
                    LEFT JOIN code USING(no_code) 
                    WHERE {0} and code = '{1}'{2}", 
                ConditionCode.RetourWhereArticle("code"),
                Ean.Trim().TrimStart('0').Replace("'", "''"),
                CodeMagasin == null ? "" : String.Format(" and magasin.code_magasin = {0}", CodeMagasin),
                StockNET ? "(stock - qrev)" : "stock"));

            // A null sum (no matching code) and a non-positive total both return 0.
            if (stock_result != null && stock_result.Value > 0)
            {
                return stock_result.Value;
            }
            else
            {
                return 0;
            }
        }

        [PHCAPI(LectureRights, null, true)]
        [PHCAPIMethodDoc("Retourne le stock pour plusieurs article et magasin.<br/>Si le stock est négatif pour un article la fonction retour 0", null,
            "Stock<br/>retour toujours zéro, si l'article est inconnue ou si le stock est négatif")]
        public static StockArticle[] GetStocksEan(ContexteMetier ContexteMetier,
            [PHCAPIParamDoc("Liste de code barres articles en XML ou en JSON (Le SKU est le \"code barre d'une taille\")")] string[] Eans,
            [PHCAPIParamDoc("Liste des numéros de magasins en XML ou en JSON ou null pour tous les magasins")] int [] CodeMagasins = null,
            [PHCAPIParamDoc("Retourne l’agrégeas du stock de tous les magasins demandés")] bool agregeas = false,
            [PHCAPIParamDoc("retourne le stock moins les réservations clients (Positionner cette variable à vrai pour le stock des sites internet)")] bool StockNET = false)
        {
            // Barcodes are trimmed and stripped of leading zeros to match the stored form; quoting
            // for the IN list is left to GenerationINCote.
            List<string> codes_filtres = new List<string>();
            List<StockArticle> la = new List<StockArticle>();
            foreach (string itm in Eans)
            {
                codes_filtres.Add(itm.Trim().TrimStart('0'));
            }
            // The join to magasin on true pairs each matching code with every store, or with each
            // listed store. The article join then finds that store's article, if there is one. A
            // store without the article still gives a row, with COALESCE supplying 0 and
            // no_article null.
            ContexteMetier.SQLReader(String.Format(@"SELECT COALESCE({3}, 0), code_magasin, no_article, code 
                    FROM code 
                    LEFT JOIN critcode USING(no_code)
                    LEFT JOIN magasin ON(true)
                    LEFT JOIN article ON(article.no_critmod = critcode.no_critmod and article.no_libtaille = critcode.no_libtaille and article.no_magasin = magasin.no_magasin) 
                    WHERE {0} and code IN({1}){2}", 
                ConditionCode.RetourWhereArticle("code"), 
                RepCommon.StringSQL.GenerationINCote(codes_filtres),
                CodeMagasins != null ?
                    String.Format(" and magasin.code_magasin IN({0})", RepCommon.StringSQL.GenerationIN(CodeMagasins))
                    : "",
                StockNET ? "(stock - qrev)" : "stock"),
                (data) =>
                {
                    StockArticle sa = new StockArticle();
                    sa.stock = data.DataReader.GetInt32(0);
                    // Negative stock is reported as 0 on each row, before any aggregation.
                    if (sa.stock < 0) { sa.stock = 0; }
                    sa.code_magasin = data.DataReader.GetInt32(1);

                    // no_article is null when the store has no article for this code, so IDArticle
                    // stays null.
                    if (!data.DataReader.IsDBNull(2))
                    {
                        sa.IDArticle = data.DataReader.GetInt64(2);
                    }

                    // EAN holds the code as stored, trimmed; _Agregeas groups rows on this value.
                    sa.EAN = data.DataReader.GetString(3).Trim();

                    la.Add(sa);
                });

            // Aggregation replaces the per-store rows in the same list.
            if (agregeas)
                _Agregeas(ref la);

            return la.ToArray();
        }

        [PHCAPI(LectureRights, null, true)]
        [PHCAPIMethodDoc("Retourne le stock en fonction de la date de denière modification et magasin.<br/>Si le stock est négatif pour un article la fonction retour 0", null,
            "Stock<br/>retour toujours zéro, si l'article est inconnue ou si le stock est négatif")]
        public static StockArticle[] GetStockUpdatedAt(ContexteMetier ContexteMetier,
            [PHCAPIParamDoc("Date de filtrage (format 2019-01-01 00:00:00) en UTC")] string updatedAt,
            [PHCAPIParamDoc("Liste des numéros de magasins en XML ou en JSON ou null pour tous les magasins")] int[] CodeMagasins = null,
            [PHCAPIParamDoc("Si vrai l’exportation Gencod est privilégié sur le EAN Polaris")] bool Gencod = true,
            [PHCAPIParamDoc("Retourne l’agrégeas du stock de tous les magasins demandés")] bool agregeas = false,
            [PHCAPIParamDoc("retourne le stock moins les réservations clients (Positionner cette variable à vrai pour le stock des sites internet)")] bool StockNET = false)
        {
            // An empty string returns an empty array without touching the database.
            if(updatedAt == "")
            {
                return (new StockArticle[0]);
            }

            StringSQL.FromSQLUDateTime(updatedAt);
            List<StockArticle> la = new List<StockArticle>();

            // For each article changed at or after updatedAt, the inner subquery picks one code
            // for its model and size from a limited range of code types. It takes the highest type
            // first when Gencod is true and the lowest first otherwise, with ties broken by code.
            // DISTINCT removes duplicate rows, and the store filter applies only when CodeMagasins
            // is given.
            ContexteMetier.SQLReader(String.Format(@"SELECT distinct COALESCE({3}, 0), code_magasin, no_article, (SELECT code FROM code  LEFT JOIN critcode USING(no_code) WHERE critcode.no_libtaille = article.no_libtaille and critcode.no_critmod = article.no_critmod AND (code.type <= 1 or code.type >= 14)  ORDER BY code.type {0},code.code limit 1)
                    FROM article                   
                    LEFT JOIN magasin USING(no_magasin)              
                    WHERE article.t_lastmodif >= '{1}'{2}",
                 Gencod ? "desc" : "asc", updatedAt == null ? null : updatedAt.Replace("'", "''"),
                 CodeMagasins != null ? String.Format(" and magasin.code_magasin IN({0})", RepCommon.StringSQL.GenerationIN(CodeMagasins)) : "",
                 StockNET ? "(stock - qrev)" : "stock"),
                    (data) =>
                    {
                        StockArticle sa = new StockArticle();
                        sa.stock = data.DataReader.GetInt32(0);
                        if (sa.stock < 0) { sa.stock = 0; }
                        sa.code_magasin = data.DataReader.GetInt32(1);
                        if (!data.DataReader.IsDBNull(2))
                        {
                            sa.IDArticle = data.DataReader.GetInt64(2);
                        }
                        // An article with no qualifying code gets an empty EAN. With agregeas, all
                        // such articles fall under the same empty key and their stock is summed
                        // together.
                        sa.EAN = data.DataReader.IsDBNull(3) ? "" : data.DataReader.GetString(3).Trim();
                        la.Add(sa);
                    });

            if (agregeas)
                _Agregeas(ref la);

            return la.ToArray();
        }

        [PHCAPI(LectureRights, null, true)]
        [PHCAPIMethodDoc("Retourne le stock pour plusieurs article.<br/>Si le stock est négatif pour un article la fonction retour 0", null,
            "Stock<br/>retour toujours zéro, si l'article est inconnue ou si le stock est négatif")]
        public static StockArticle[] GetStockIDArticles(ContexteMetier ContexteMetier,
            [PHCAPIParamDoc("Liste de numéros articles en XML ou en JSON (SKU réel aux site)")] long[] IDArticles,
            [PHCAPIParamDoc("Si vrai l’exportation Gencod est privilégié sur le EAN Polaris")] bool Gencod = true,
            [PHCAPIParamDoc("Retourne l’agrégeas du stock de tous les magasins demandés")] bool agregeas = false,
            [PHCAPIParamDoc("retourne le stock moins les réservations clients (Positionner cette variable à vrai pour le stock des sites internet)")] bool StockNET = false)
        {
            List<StockArticle> la = new List<StockArticle>();

            // Runs the same per-article query as GetStockUpdatedAt, but selects by a list of
            // article numbers instead of a modification date. Unknown numbers simply produce no
            // row.
            ContexteMetier.SQLReader(String.Format(@"SELECT distinct COALESCE({2}, 0), code_magasin, no_article, (SELECT code FROM code  LEFT JOIN critcode USING(no_code) WHERE critcode.no_libtaille = article.no_libtaille and critcode.no_critmod = article.no_critmod AND (code.type <= 1 or code.type >= 14) ORDER BY code.type {0},code.code limit 1)
                    FROM article                   
                    LEFT JOIN magasin USING(no_magasin)    
                    WHERE article.no_article IN({1})",
                 Gencod ? "desc" : "asc", StringSQL.GenerationIN(IDArticles),
                 StockNET ? "(stock - qrev)" : "stock"),
                    (data) =>
                    {
                        StockArticle sa = new StockArticle();
                        sa.stock = data.DataReader.GetInt32(0);
                        if (sa.stock < 0) { sa.stock = 0; }
                        sa.code_magasin = data.DataReader.GetInt32(1);
                        if (!data.DataReader.IsDBNull(2))
                        {
                            sa.IDArticle = data.DataReader.GetInt64(2);
                        }
                        sa.EAN = data.DataReader.IsDBNull(3) ? "" : data.DataReader.GetString(3).Trim();
                        la.Add(sa);
                    });
            // With agregeas, articles that share the chosen code are summed into one row with no
            // store or id.
            if (agregeas)
                _Agregeas(ref la);

            return la.ToArray();
        }

        /// <summary>
        /// Folds rows by EAN. The first row for an EAN is copied into a new StockArticle with store
        /// and id cleared, and later rows add their already clamped stock to it. Example: EAN X at
        /// 3 in store 1 and at 0 (clamped from -2) in store 2 becomes one row X with stock 3. The
        /// list is then refilled in place, so the caller's list ends with one row per distinct EAN.
        /// </summary>
        private static void _Agregeas(ref List<StockArticle> sa)
        {
            Dictionary<string, StockArticle> dict_stock = new Dictionary<string, StockArticle>();
            foreach(StockArticle tmp in sa)
            { 
                if(dict_stock.ContainsKey(tmp.EAN))
                {
                    dict_stock[tmp.EAN].stock = dict_stock[tmp.EAN].stock + tmp.stock;
                }
                else
                {
                    StockArticle newone = new StockArticle();
                    newone.EAN = tmp.EAN;
                    newone.code_magasin = null;
                    newone.IDArticle = null;
                    newone.stock = tmp.stock;
                    dict_stock.Add(newone.EAN, newone);
                }
            }

            sa.Clear();
            sa.AddRange( dict_stock.Values );
        }
        /// <summary>
        /// Turns a store code into its internal number and throws when no store has that code.
        /// _PutTransfert calls it for both stores before doing anything else.
        /// </summary>
        public static long CheckMagasin(ContexteMetier ctx, int code) 
        {
            object mag = ctx.SQLReader(String.Format("SELECT no_magasin FROM magasin WHERE code_magasin = {0}", code));
            if (mag == null){
                throw new Exception(String.Format("le magasin code {0} est introuvable", code));
            }
            return (long)mag;
        }

        [PHCAPI(LectureRights, null, true)]
        [PHCAPIMethodDoc("Créer une demande transfert pour une liste d'article", null, "Liste des codes de transferts créés.")]
        public static List<long> PutTransfert(ContexteMetier ContexteMetier,
            [PHCAPIParamDoc("Code du magasin émetteur")] int CodeEmetteur,
            [PHCAPIParamDoc("Code du magasin récepteur")] int CodeRecepteur,
            [PHCAPIParamDoc("Liste des articles à transferer en XML ou en JSON")] TransfertArticle[] TransfertArticles,
            [PHCAPIParamDoc("Type du tranfert<br/>\r\nCI : Commande interne<br/>\r\nPT : Préparation transfert<br/>\r\nVCI : Commande interne avec gestion du coefficient sur prix d'achat<br/>\r\nTR : Transfert<br/>\r\nVTR : Commande interne avec gestion du coefficient sur prix d'achat<br/>\r\nRET : Retour de marchange après un transfer avec coefficient sur prix d'achat")] string TypeDeTransfert = "CI",
            [PHCAPIParamDoc("Politique de contrôle du transfert. Ne pas renseigner pour utiliser la politique générale définie")] MetierMvt.PolitiqueDeSaisie politiqueDeSaisie = default(MetierMvt.PolitiqueDeSaisie)
            )
        {
            // Returns one number per movement built by _PutTransfert, read from that movement's
            // header. Value throws if a movement has no header number.
            List<long> lst_no_mvt_gen = new List<long>();
            foreach (var piu_mvt in _PutTransfert(ContexteMetier, CodeEmetteur, CodeRecepteur, TransfertArticles, TypeDeTransfert, politiqueDeSaisie))
            {
                lst_no_mvt_gen.Add(piu_mvt.GetMvtEntNoMvtEnt().Value);
            }
            return lst_no_mvt_gen;
        }

        public static List<MetierMvt> _PutTransfert(ContexteMetier ContexteMetier,
            [PHCAPIParamDoc("Code du magasin émetteur")] int CodeEmetteur,
            [PHCAPIParamDoc("Code du magasin récepteur")] int CodeRecepteur,
            [PHCAPIParamDoc("Liste des articles à transferer en XML ou en JSON")] TransfertArticle[] TransfertArticles,
            [PHCAPIParamDoc("Type du tranfert<br/>\r\nCI : Commande interne<br/>\r\nPT : Préparation transfert<br/>\r\nVCI : Commande interne avec gestion du coefficient sur prix d'achat<br/>\r\nTR : Transfert<br/>\r\nVTR : Commande interne avec gestion du coefficient sur prix d'achat<br/>\r\nRET : Retour de marchange après un transfer avec coefficient sur prix d'achat")] string TypeDeTransfert = "CI",
            [PHCAPIParamDoc("Politique de contrôle du transfert. Ne pas renseigner pour utiliser la politique générale définie")] MetierMvt.PolitiqueDeSaisie politiqueDeSaisie = default(MetierMvt.PolitiqueDeSaisie )
            )
        {
            // Both stores are checked first, so an unknown sender or receiver fails before any
            // article lookup or movement.
            long emetteur = CheckMagasin(ContexteMetier, CodeEmetteur);
            long recepteur = CheckMagasin(ContexteMetier, CodeRecepteur);

            MetierMvt.TypeUniversalMvt type = default(MetierMvt.TypeUniversalMvt);
            // Matching ignores case. CI and any value not listed fall to the default, Commande
            // with DocCommandeInterne. The V variants add Valorise to the matching type without
            // it.
            switch( TypeDeTransfert.ToLower())
            {
                case "pt":
                    type = MetierMvt.TypeUniversalMvt.DocPreparationTransfert;
                    break;
                case "ret":
                    type = MetierMvt.TypeUniversalMvt.Retour;
                    break;
                case "vtr":
                    type = MetierMvt.TypeUniversalMvt.Commande | MetierMvt.TypeUniversalMvt.DocTransfert | MetierMvt.TypeUniversalMvt.Valorise;
                    break;
                case "tr":
                    type = MetierMvt.TypeUniversalMvt.Commande | MetierMvt.TypeUniversalMvt.DocTransfert ;
                    break;
                case "vci":
                    type = MetierMvt.TypeUniversalMvt.Commande | MetierMvt.TypeUniversalMvt.DocCommandeInterne | MetierMvt.TypeUniversalMvt.Valorise;
                    break;
                case "ci":
                default:
                    type = MetierMvt.TypeUniversalMvt.Commande | MetierMvt.TypeUniversalMvt.DocCommandeInterne;
                    break;
            }

            // Starts empty and is read only after ImportationTransfert, so the movements returned
            // are the ones that call puts into it.
            Dictionary<string, MetierMvt> DicMetier = new Dictionary<string, MetierMvt>();

            // Holds one transfer line per key; each line keeps its sizes keyed by size order.
            Dictionary<string, MetierMvt.LigneTra> dicLignes = new Dictionary<string, MetierMvt.LigneTra>();
            // A single timestamp shared by every line and also used to choose the collection.
            DateTime dateTra = DateTime.Now;
            // Takes the latest non-quarantined collection that started on or before now, and falls
            // back to the latest non-quarantined collection overall.
            Nullable<long> noCollection = (Nullable<long>)ContexteMetier.SQLReader(string.Format(
                @"SELECT COALESCE((SELECT no_collection FROM collection WHERE date_debut <= '{0}' and quarantaine = 0 ORDER BY date_debut DESC LIMIT 1), (SELECT no_collection FROM collection WHERE quarantaine = 0 ORDER BY date_debut DESC LIMIT 1))",
                 StringSQL.FormatSQLDate(dateTra)));
                // If no such collection exists, the fixed number below is used instead.
                if (noCollection == null)
                    noCollection = 16384;

            foreach (var ent in TransfertArticles)
            {
                string sql = "";
                // Same lookup as in PostAjustement, except the size order is also read, because
                // lines index their sizes by it.
                if (ent.IDArticle != null)
                {
                    sql = String.Format(@"SELECT no_critmod, lt.no_libtaille, lt.ordre 
                                            FROM article
                                            LEFT JOIN libtaille AS lt USING(no_libtaille)
                                            WHERE no_article = {0}", ent.IDArticle);
                }
                else if (ent.Ean != null && ent.Ean.Trim() != "")
                {
                    sql = String.Format(@"SELECT a.no_critmod, lt.no_libtaille, lt.ordre 
                                            FROM article as a
                                            LEFT JOIN libtaille AS lt USING(no_libtaille)
                                            LEFT JOIN critcode as cc ON(a.no_critmod = cc.no_critmod and cc.no_libtaille = a.no_libtaille) 
                                            LEFT JOIN code USING(no_code)
                                            WHERE code = '{0}' AND {1} limit 1", ent.Ean.Trim().TrimStart('0').Replace("'", "''"), ConditionCode.RetourWhereArticle("code"));
                }
                else
                {
                    continue;
                }
                ContexteMetier.SQLReader(sql, (data) => {
                    long no_critmod = data.DataReader.GetInt64(0);
                    long no_libtaille = data.DataReader.GetInt64(1);
                    int ordre = data.DataReader.GetInt32(2);

                    // The key combines model, sender and receiver. Both stores are fixed for the
                    // call, so in practice this gives one line per model.
                    string key = String.Format("{0}-{1}-{2}", no_critmod, emetteur, recepteur);

                    if (!dicLignes.ContainsKey(key))
                    {
                        var ligne = new MetierMvt.LigneTra();
                        ligne.TypeUniversalMvt = type;
                        ligne.No_CritMod = no_critmod;
                        ligne.No_MagasinE = emetteur;
                        ligne.No_MagasinR = recepteur;
                        ligne.DateTra = dateTra;
                        ligne.No_Collection = noCollection;
                        dicLignes.Add(key, ligne); 
                    }

                    // Sizes are keyed by their order as a string, and a repeated size adds its
                    // quantity. Example: two entries for the same model and order 4 with Qte 2 and
                    // 5 leave Qte 7 on that size.
                    if (!dicLignes[key].Tailles.ContainsKey(ordre.ToString()))
                    {
                        var ctmp = new MetierMvt.LigneTra.CTailles(ordre);
                        ctmp.No_LibTaille = no_libtaille;
                        ctmp.Ordre = ordre;
                        ctmp.Qte = ent.Qte;
                        dicLignes[key].Tailles.Add(ordre.ToString(), ctmp);
                    }
                    else
                    {
                        dicLignes[key].Tailles[ordre.ToString()].Qte += ent.Qte;
                    }
                }
                );
            }

            using (ContexteMetier.UseLog("API"))
            // Sinon, fonction ImportationTransfert va creer des lignes logs, ce qui va casser le fonctionnement des web_service_api_calls.
            {
                // Passes all grouped lines, the translated label, the transfer type and
                // politiqueDeSaisie to ImportationTransfert. The built movements come back through
                // DicMetier.
                MetierMvt.ImportationTransfert(ContexteMetier, dicLignes, DicMetier, LoadPack.Translate("Transfert par web service"), 1, type, politiqueDeSaisie, null, ContexteMetier.Logs, true, true, null);

                List<MetierMvt> liste_mvt = new List<MetierMvt>();
                foreach (var item in DicMetier)
                {
                    liste_mvt.Add(item.Value);
                }

                return liste_mvt;
            }
        }
    }
}
