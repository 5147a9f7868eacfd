/*
 * Prints product labels on a directly attached label printer from article or document-line data.
 * Print, the Port.IEditPort entry point, passes the options to _Print. _Print opens the port,
 * takes preloaded rows or builds them with LoadData from one of two SQL queries, and sends each
 * row through _PrintInfoModele. The dispatcher picks a layout by the row's lowercase label type.
 * Types 1, 5, 6 and 7 write EPL commands once with a copy count, while the octo+ layouts loop per
 * copy, and each copy gets a new RFID value from CalculRFID through the replicator. The number
 * format and the one-time currency command flag are both reset at the start of every _Print call,
 * so the layout methods rely on _Print having run first.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;

using TemplateObjet;
using TemplateObjet.API;
using LoadResources;
using logger;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using EditionsSpec.Etiquettes;
using LienSGBDM;
using RepCommon;
using Port;
using ImpressionDirect.ParamIDirect;
using norteRo.Metier.Mouvement;
using Filters;
using Parametre;

namespace ImpressionDirect.Eltron
{
    /// <summary>
    /// Etiquette de rayon VB
    /// </summary>
    public class EltronBon : CodePos, Port.IEditPort
    {
        /// <summary>
        /// Compressed graphic data placed inside the ^GFA command of all three octo+ layouts,
        /// followed by ':A443'. It is sent exactly as stored, so it must stay consistent with the
        /// byte counts given in that ^GFA command.
        /// </summary>
        private const string LOGO = "eJzl0bEKwjAQBuCrCWQRuzqIeY0OhfZR+gpuFgTzAD5UwcFXcAz4AhkzpMbLXYoVRBDcvOXjyOUnXAD+vYRj9Z2N0SSKUQ90bHlADUCWyu9JHerktonrZH0ozREnKqdM41ErjEb7m8UGYHdxhSW98KxcZuWLjuzPbGVBBZZy6o7dALvCpwSWengqJ9uZi6yYNJw/k+7PVCdWXrNdtv3s+7yIhXspko72HaP92W9+Ww8uPFOc";

        /// <summary>
        /// Copy of the current culture's number format with the currency group separator blanked.
        /// It is rebuilt at the start of each _Print, and FormatPV reads it, so it is null until a
        /// print run has started.
        /// </summary>
        protected System.Globalization.NumberFormatInfo _NumberFormatInfo;

        /// <summary>
        /// True while the command written by _ForceEuro has not yet gone out in the current run.
        /// _Print sets it back to true and the first EPL label of the run clears it, so the command
        /// is sent once per run rather than once per label.
        /// </summary>
        private bool _FError = true;

        #region Constructeur
        /// <summary>
        /// Constructeur.
        /// </summary>
        public EltronBon()
        {
            // Turns off the inherited AttentAfficheur flag for this printer.
            this.AttentAfficheur = false;
        }
        #endregion

        #region Interface3
        /// <summary>
        /// The first extra argument must be an OptionBons, otherwise the cast throws before the
        /// port is touched. Any further arguments are ignored.
        /// </summary>
        public void Print(ContexteMetier ContexteMetier, params object[] donnees)
        {
            _Print(ContexteMetier, (OptionBons)donnees[0]);
        }
        #endregion

        #region _Print
        private void _Print(ContexteMetier ContexteMetier, OptionBons OptionBons)
        {
            // Sum of the Qte of every row handed to the printer, logged at the end. It is added
            // before each row prints, so after a port error it also includes the row that failed.
            int nbEtiquette = 0;

            // Refuses to start when the port is not configured or not available. This happens
            // before Open, so the finally block below never closes a port that was not opened.
            if (!this.IsPort())
            {
                throw new UEG_Exception(150994989, LoadPack.Translate(": Erreur de paramétrage sur le port ou le port n'est pas disponible"));
            }

            this.Open();
            try
            {
                // The format is cloned so that blanking the separator leaves the thread's culture
                // untouched. FormatPV formats every EPL price with this copy.
                this._NumberFormatInfo = (System.Globalization.NumberFormatInfo)System.Globalization.NumberFormatInfo.CurrentInfo.Clone();
                this._NumberFormatInfo.CurrencyGroupSeparator = "";

                // Re-arms _ForceEuro so that the first EPL label of this run sends its command
                // again.
                this._FError = true;

                List<InfoEtiquetteEltron> res = null;
                // Preloaded rows take priority; otherwise rows are loaded only when Ligne holds
                // ids. Because LoadData is called here only with a non-null Ligne, its
                // filter-driven branch is never reached from this method. With neither source set,
                // res stays null and the run stops with the exception below.
                if (OptionBons.EtiquetteDataLoaded == null)
                {
                    if (OptionBons.Ligne != null)
                    {
                        res = LoadData(ContexteMetier.ProgressTraitment, OptionBons);
                    }
                }
                else
                {
                    res = OptionBons.EtiquetteDataLoaded;
                }
                // An empty list passes this check and simply prints nothing.
                if (res == null)
                {
                    throw new UEG_Exception(150994989, LoadPack.Translate("Aucune donnée n'est disponible"));
                }

                foreach (InfoEtiquetteEltron InfoModele in res)
                {
                    // Lets the user cancel between rows; the octo+ layouts also flush and check
                    // for errors inside their own per-copy loops.
                    ContexteMetier.ProgressTraitment.CancelCheck();

                    nbEtiquette += InfoModele.Qte;
                    // Writes the row's labels and returns the pause to take before the next row.
                    int wait = _PrintInfoModele(ContexteMetier, InfoModele);
                    // A port error stops the remaining rows and also skips the final flush below.
                    if (this.Port.IsErreur)
                    {
                        break;
                    }

                    ContexteMetier.ProgressTraitment.CancelableSleep(wait);
                }

                if(!this.Port.IsErreur)
                {
                    // Final flush with the second argument true, whereas the per-copy flushes of
                    // the octo+ layouts pass false. The EPL layouts never call FlushBlock
                    // themselves, so their output depends on this call.
                    this.Port.FlushBlock(ContexteMetier.ProgressTraitment, true);
                }

                ContexteMetier.Logs.Warning("nombre d'étiquettes " + nbEtiquette.ToString());
            }
            finally
            {
                // Closes the port whether the run finished, found no data, was cancelled or threw.
                this.Close();
            }
        }

        /// <summary>
        /// Rewrites table-qualified column names from the sort settings into the aliases declared
        /// in LoadData's queries; for example, 'article.pva, modele.code_modele' becomes 'a.pva,
        /// m.code_modele'. sous_famille and classification both map to rfs, the alias bound to the
        /// classification table. A name not listed passes through unchanged, which resolves only
        /// where a query aliases a table to its own name, as with marque.
        /// </summary>
        private static string ReplaceTableByAlias(string query)
        {
            return query
                .Replace("modele.", "m.")
                .Replace("sous_famille.", "rfs.")
                .Replace("classification.", "rfs.")
                .Replace("article.", "a.")
                .Replace("magasin.", "mag.")
                .Replace("libtaille.", "lt.")
                .Replace("critmod.", "c.")
                .Replace("niveau1.", "n1.")
                .Replace("niveau2.", "n2.")
                .Replace("niveau3.", "n3.")
                .Replace("niveau4.", "n4.")
                .Replace("categorie1.", "c1.")
                .Replace("categorie2.", "c2.")
                .Replace("categorie3.", "c3.")
                .Replace("categorie4.", "c4.")
            ;
        }

        /// <summary>
        /// Quotes a value as an SQL string literal, doubling any embedded single quotes and turning
        /// null into an empty literal. For example, l'été gives 'l''été', and null gives ''.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }

        /// <summary>
        /// Builds the non-intercalaire ORDER BY list from the stock sort settings, translated to
        /// the query aliases.
        /// </summary>
        private static string GetOrderBy(OptionBons OptionsBon)
        {
            return ReplaceTableByAlias(PlancheEtiquettes.FormatSortAttributes(OptionsBon.SortingEtiquettesStock, null));
        }

        /// <summary>
        /// Builds label rows from the database and returns them in print order, never null. In
        /// Articles mode, Ligne holds article ids, and each row's quantity is Qte times the number
        /// of times its id appears. Otherwise, Ligne holds document line ids (or is null, in which
        /// case a saved user filter selects the lines) and the quantity comes from the query. Both
        /// queries must keep their first twenty columns in the order that _ReadInfoModele reads by
        /// position.
        /// </summary>
        public static List<InfoEtiquetteEltron> LoadData(TemplateObjet.ProgressTraitment Traitment, OptionBons OptionsBon)
        {
            List<InfoEtiquetteEltron> res = new List<InfoEtiquetteEltron>();
            // Condition that decides which code becomes the label barcode in the first COALESCE
            // branch of both queries. By default it comes from the shared article code rule for
            // alias co.
            string AddCondition = ConditionCode.RetourWhereArticle("co");

            // si un gencode est défini pour l'export de la sphère!
            if (OptionIDirect.EltronBonActif)
            {
                // An empty prefix keeps only the type 1 restriction; otherwise codes must also
                // start with the prefix, with quotes doubled. For example, prefix 301 gives
                // co.type = 1 AND co.code like '301%'.
                if (OptionIDirect.EltronBonGencod == "")
                {
                    AddCondition = "co.type = 1";
                }
                else
                {
                    AddCondition = String.Format("co.type = 1 AND co.code like '{0}%'", (OptionIDirect.EltronBonGencod ?? "").Replace("'", "''"));
                }
            }

            if (OptionsBon.Mode == OptionBons.Modes.Articles)
            {
                // Counts each article id in Ligne; ids 12, 12, 40 give {12: 2, 40: 1}. The query
                // then runs on the distinct ids, and each count is multiplied back in per row.
                Dictionary<string,int> dicArt = new Dictionary<string, int>();
                foreach(string no_article in OptionsBon.Ligne)
                {
                    if (dicArt.ContainsKey(no_article))
                        dicArt[no_article]++;
                    else
                        dicArt.Add(no_article, 1);
                }

                // Column order matters: positions 0-13 and 15-19 are read by index in
                // _ReadInfoModele. Position 14 is the intercalaire sort expression aliased qte,
                // which this branch never reads because quantities come from dicArt.
                StringBuilder queryart = new StringBuilder("SELECT m.code_modele, m.libelle, c.libelle, n2.libelle, n3.libelle, lt.libelle, a.pva, ");
                // Barcode fallback chain: the lowest code meeting AddCondition, then the lowest
                // type 1 code, then the lowest type 0 code for the same critmod and size. The
                // condition sits inside the LEFT JOIN, so when no code matches, MIN returns NULL
                // and the next branch is tried.
                queryart.AppendFormat("COALESCE((SELECT MIN(co.code) FROM critcode AS cc LEFT JOIN code AS co ON(cc.no_code = co.no_code AND {0}) WHERE cc.no_critmod = a.no_critmod AND cc.no_libtaille = a.no_libtaille), ", AddCondition);
                queryart.Append("COALESCE((SELECT MIN(co1.code) FROM code AS co1 LEFT JOIN critcode AS cc1 ON(co1.no_code = cc1.no_code) ");
                queryart.Append("WHERE co1.type = 1 AND cc1.no_critmod = c.no_critmod AND cc1.no_libtaille = a.no_libtaille), (SELECT MIN(co2.code) FROM code AS co2 ");
                queryart.Append("LEFT JOIN critcode AS cc2 ON(co2.no_code = cc2.no_code) WHERE co2.type = 0 AND cc2.no_critmod = c.no_critmod AND ");
                queryart.Append("cc2.no_libtaille = a.no_libtaille))), rfs.t_coderef, marque.nom, col.libelle, a.pa, mag.code_magasin, et.libelle,  ");

                queryart.Append(ReplaceTableByAlias(PlancheEtiquettes.FormatSortAttributes(OptionsBon.IntercalaireEtiquettesStock, null)));

                queryart.Append(" as qte ");
                // Column 17 is the classification array that _ReadInfoModele splits. Column 18 is
                // the lowest type 14 code, or an empty string, and is stored as the GTIN used for
                // RFID values.
                queryart.Append(", n2.libelle, coderef(m.coderef, c.coderef), getsclassificationcourt(m.no_classification), COALESCE((SELECT MIN(co1.code) FROM code AS co1 LEFT JOIN critcode AS cc1 ON(co1.no_code = cc1.no_code) WHERE co1.type = 14 AND cc1.no_critmod = c.no_critmod AND cc1.no_libtaille = a.no_libtaille), ''), a.no_dispotaille ");
                // lt.ordre serves the intercalaire ORDER BY, and no_article lets each row find its
                // count in dicArt; both are also grouping keys.
                queryart.Append(", lt.ordre, a.no_article ");
                queryart.Append("FROM article AS a LEFT JOIN critmod AS c ON(a.no_critmod = c.no_critmod) LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");
                queryart.Append("LEFT JOIN niveau3 AS n3 ON(c.no_niveau3 = n3.no_niveau3) LEFT JOIN niveau2 AS n2 ON(c.no_niveau2 = n2.no_niveau2) ");
                queryart.Append("LEFT JOIN niveau1 AS n1 ON(c.no_niveau1 = n1.no_niveau1) LEFT JOIN niveau4 AS n4 ON(c.no_niveau4 = n4.no_niveau4) ");
                queryart.Append("LEFT JOIN categorie1 AS c1 ON(c1.no_categorie1 = m.no_categorie1) ");
                queryart.Append("LEFT JOIN categorie2 AS c2 ON(c2.no_categorie2 = m.no_categorie2) ");
                queryart.Append("LEFT JOIN categorie3 AS c3 ON(c3.no_categorie3 = m.no_categorie3) ");
                queryart.Append("LEFT JOIN categorie4 AS c4 ON(c4.no_categorie4 = m.no_categorie4) ");
                queryart.Append("LEFT JOIN libtaille AS lt ON(a.no_libtaille = lt.no_libtaille) ");
                queryart.Append("LEFT JOIN classification AS rfs ON(rfs.no_classification = m.no_classification) ");
                queryart.Append("LEFT JOIN marque AS marque ON (marque.no_marque = m.no_marque) LEFT JOIN collection AS col ON(col.no_collection = c.no_collection) ");
                // A non-empty PrintToEtqNo forces every row onto that label; otherwise each
                // model's own label is joined. The label's libelle becomes the layout selector
                // read by _PrintInfoModele.
                queryart.AppendFormat("LEFT JOIN magasin AS mag ON(mag.no_magasin = a.no_magasin) LEFT JOIN etiquette AS et ON({0}) ", OptionsBon.PrintToEtqNo != null && OptionsBon.PrintToEtqNo != "" ? "et.no_etiquette = " + SqlLiteral(OptionsBon.PrintToEtqNo) : "et.no_etiquette = m.no_etiquette");

                // Selects only the distinct ids collected above. Since a.no_article is a grouping
                // key, rows are never merged across article ids.
                queryart.AppendFormat("WHERE a.no_article IN({0}) GROUP BY m.code_modele, m.libelle, c.libelle, n2.libelle, n3.libelle, lt.libelle, a.pva, rfs.t_coderef, marque.nom, col.libelle, a.pa, mag.code_magasin, et.libelle, lt.ordre, a.no_article, c.no_critmod, a.no_libtaille, m.coderef, c.coderef, m.no_classification", StringSQL.GenerationIN(dicArt.Keys));

                // Intercalaire output is ordered by size order only; otherwise it follows the
                // configured stock sort.
                if (OptionsBon.Intercalaire)
                {
                    queryart.Append(" ORDER BY lt.ordre");
                }
                else
                {
                    queryart.Append(" ORDER BY ");
                    queryart.Append(GetOrderBy(OptionsBon));
                }

                SQLDirectReader ReaderArt = new SQLDirectReader(SGBDM.ListeConnexions);
                // The outer reader only supplies a connection. The real query runs on that same
                // connection, so the geqo setting changed here applies to it.
                ReaderArt.RawTraitement += delegate(SQLDirectReader Reader)
                {
                    // Stockage du geqo
                    SQLDirectReader.GetGeqo(Reader, Reader.SQLConnection);
                    // GetGeqo stores the connection's current value in the static Geqo_threshold.
                    // It is copied to a local at once so it can be put back after the query.
                    int GeqoOldValue = SQLDirectReader.Geqo_threshold;
                    SQLDirectReader.SetGeqo(Reader, Reader.SQLConnection, 16);

                    SQLDirectReader _ReaderReqArt = new SQLDirectReader(Reader.SQLConnection, queryart.ToString());
                    _ReaderReqArt.DatasTraitment += delegate(SQLDirectReader Reader2, SQLReaderResult SqlDataResult)
                    {
                        while (SqlDataResult.DataReader.Read())
                        {
                            Reader2.CancelCheck();

                            InfoEtiquetteEltron InfoModele = _ReadInfoModele(SqlDataResult);
                            // The id is read by column name because it sits beyond the positional
                            // columns that both queries share.
                            string no_article = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("no_article"));
                            // With Qte 2 and an id listed three times, this row prints 6 labels.
                            InfoModele.Qte = OptionsBon.Qte * dicArt[no_article];

                            res.Add(InfoModele);
                        }
                    };

                    // Runs the inner query on the outer reader's connection; the geqo value is
                    // restored only after this call returns.
                    _ReaderReqArt.Execute(Reader);

                    // Remise du geqo
                    SQLDirectReader.SetGeqo(Reader, Reader.SQLConnection, GeqoOldValue);
                };
                ReaderArt.Execute(Traitment);
            }
            else
            {
                // Gestion des entêtes
                StringBuilder query = new StringBuilder();

                // Line mode: the qte column at position 14 is read, and rows whose qte is 0 or
                // less are dropped.
                query.Append("SELECT m.code_modele, m.libelle, c.libelle, n2.libelle, n3.libelle, lt.libelle, ");

                // facture, reception, avoir, receptionf and commande_achat take d.pv; every other
                // movement type takes d.pvttc. The chosen column fills position 6, the printed
                // price.
                switch (OptionsBon.TypeMvt)
                {
                    case MetierMvt.TypeRealMvt.facture:
                    case MetierMvt.TypeRealMvt.reception:
                    case MetierMvt.TypeRealMvt.avoir:
                    case MetierMvt.TypeRealMvt.receptionf:
                    case MetierMvt.TypeRealMvt.commande_achat:
                        query.Append("d.pv, ");
                        break;
                    default:
                        query.Append("d.pvttc, ");
                        break;
                }

                query.AppendFormat("COALESCE((SELECT MIN(co.code) FROM critcode AS cc LEFT JOIN code AS co ON(cc.no_code = co.no_code AND {0}) WHERE cc.no_critmod = a.no_critmod AND cc.no_libtaille = a.no_libtaille), ", AddCondition);
                query.Append("COALESCE((SELECT MIN(co1.code) FROM code AS co1 LEFT JOIN critcode AS cc1 ON(co1.no_code = cc1.no_code) ");
                query.Append("WHERE co1.type = 1 AND cc1.no_critmod = c.no_critmod AND cc1.no_libtaille = a.no_libtaille), (SELECT MIN(co2.code) FROM code AS co2 ");
                query.Append("LEFT JOIN critcode AS cc2 ON(co2.no_code = cc2.no_code) WHERE co2.type = 0 AND cc2.no_critmod = c.no_critmod AND ");
                query.Append("cc2.no_libtaille = a.no_libtaille))), rfs.t_coderef, marque.nom, col.libelle, ");

                // Same split for the purchase price at position 11, which _ReadInfoModele encodes
                // into Ligne_Info.
                switch (OptionsBon.TypeMvt)
                {
                    case MetierMvt.TypeRealMvt.facture:
                    case MetierMvt.TypeRealMvt.reception:
                    case MetierMvt.TypeRealMvt.avoir:
                    case MetierMvt.TypeRealMvt.receptionf:
                    case MetierMvt.TypeRealMvt.commande_achat:
                        query.Append("d.pa, ");
                        break;
                    default:
                        query.Append("d.paht, ");
                        break;
                }
                query.Append("mag.code_magasin, et.libelle, ");

                // A positive OptionsBon.Qte fixes the quantity for every line. Otherwise,
                // commande_achat prints what remains on order (ordered 10, delivered 6, cancelled
                // 1 gives 3), the four delivery-type documents print qt_liv, and store movements
                // print qt_cde for typeent 32 and qt_mvt otherwise. Each case picks its own tables
                // but aliases them d, l and e, so the shared joins, WHERE and ORDER BY below work
                // for all of them.
                switch (OptionsBon.TypeMvt)
                {
                    case MetierMvt.TypeRealMvt.commande_achat:
                        if (OptionsBon.Qte > 0) query.Append(OptionsBon.Qte.ToString() + " as qte "); else query.Append("d.qt_cde - d.qt_liv - d.qt_ann as qte ");
                        query.Append(", n2.libelle, coderef(m.coderef, c.coderef), getsclassificationcourt(m.no_classification), COALESCE((SELECT MIN(co1.code) FROM code AS co1 LEFT JOIN critcode AS cc1 ON(co1.no_code = cc1.no_code) WHERE co1.type = 14 AND cc1.no_critmod = c.no_critmod AND cc1.no_libtaille = a.no_libtaille), ''), a.no_dispotaille ");
                        query.Append("FROM detcde AS d ");
                        query.Append("LEFT JOIN ligcde AS l ON(l.no_ligcde = d.no_ligcde) ");
                        query.Append("LEFT JOIN entcde AS e ON(e.no_entcde = l.no_entcde) ");
                        query.Append("LEFT JOIN article AS a ON(a.no_article = d.no_article) ");
                        break;
                    case MetierMvt.TypeRealMvt.facture:
                    case MetierMvt.TypeRealMvt.reception:
                    case MetierMvt.TypeRealMvt.avoir:
                    case MetierMvt.TypeRealMvt.receptionf:
                        if (OptionsBon.Qte > 0) query.Append(OptionsBon.Qte.ToString() + " as qte "); else query.Append("d.qt_liv as qte ");
                        query.Append(", n2.libelle, coderef(m.coderef, c.coderef), getsclassificationcourt(m.no_classification), COALESCE((SELECT MIN(co1.code) FROM code AS co1 LEFT JOIN critcode AS cc1 ON(co1.no_code = cc1.no_code) WHERE co1.type = 14 AND cc1.no_critmod = c.no_critmod AND cc1.no_libtaille = a.no_libtaille), ''), a.no_dispotaille ");
                        query.Append("FROM detmvt AS d ");
                        query.Append("LEFT JOIN ligmvt AS l ON(l.no_ligmvt = d.no_ligmvt) ");
                        query.Append("LEFT JOIN entmvt AS e ON(e.no_entmvt = l.no_entmvt) ");
                        query.Append("LEFT JOIN article AS a ON(a.no_article = d.no_article) ");
                        break;
                    default:
                        if (OptionsBon.Qte > 0) query.Append(OptionsBon.Qte.ToString() + " as qte "); else query.Append("CASE WHEN mm.typeent = 32 THEN d.qt_cde ELSE d.qt_mvt END as qte ");
                        query.Append(", n2.libelle, coderef(m.coderef, c.coderef), getsclassificationcourt(m.no_classification), COALESCE((SELECT MIN(co1.code) FROM code AS co1 LEFT JOIN critcode AS cc1 ON(co1.no_code = cc1.no_code) WHERE co1.type = 14 AND cc1.no_critmod = c.no_critmod AND cc1.no_libtaille = a.no_libtaille), ''), a.no_dispotaille ");
                        query.Append("FROM mvtlig AS l ");
                        query.Append("LEFT JOIN mvtmagasin AS mm ON(mm.no_mvtmagasin = l.no_mvtmagasin) ");
                        // When mm.sens is zero or above, e is the movement itself. When it is
                        // negative, e is the counterpart movement with the two stores swapped and
                        // the same mvtent. Details are then taken from the line of the same
                        // critmod in e, so negative movements print the quantities and prices
                        // recorded on their counterpart.
                        query.Append("LEFT JOIN mvtmagasin AS e ON((mm.sens >= 0 and e.no_mvtmagasin = l.no_mvtmagasin) OR (mm.sens < 0 AND e.no_magasin = mm.no_magasinlien AND e.no_magasinlien = mm.no_magasin AND mm.no_mvtent = e.no_mvtent)) ");
                        query.Append("LEFT JOIN mvtlig AS ml ON(l.no_critmod = ml.no_critmod AND e.no_mvtmagasin = ml.no_mvtmagasin) ");
                        query.Append("LEFT JOIN mvtdet AS d ON(ml.no_mvtlig = d.no_mvtlig) ");
                        query.Append("LEFT JOIN mvtent AS ee ON(e.no_mvtent = ee.no_mvtent) ");
                        query.Append("LEFT JOIN article AS a ON(a.no_article = d.no_article) ");
                        break;
                }

                query.Append("LEFT JOIN critmod AS c ON(a.no_critmod = c.no_critmod) ");
                query.Append("LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");
                query.Append("LEFT JOIN niveau1 AS n1 ON(c.no_niveau1 = n1.no_niveau1) LEFT JOIN niveau4 AS n4 ON(c.no_niveau4 = n4.no_niveau4) ");
                query.Append("LEFT JOIN niveau2 AS n2 ON(c.no_niveau2 = n2.no_niveau2) ");
                query.Append("LEFT JOIN niveau3 AS n3 ON(c.no_niveau3 = n3.no_niveau3) ");
                query.Append("LEFT JOIN categorie1 AS c1 ON(c1.no_categorie1 = m.no_categorie1) ");
                query.Append("LEFT JOIN categorie2 AS c2 ON(c2.no_categorie2 = m.no_categorie2) ");
                query.Append("LEFT JOIN categorie3 AS c3 ON(c3.no_categorie3 = m.no_categorie3) ");
                query.Append("LEFT JOIN categorie4 AS c4 ON(c4.no_categorie4 = m.no_categorie4) ");
                query.Append("LEFT JOIN libtaille AS lt ON(a.no_libtaille = lt.no_libtaille) ");
                query.Append("LEFT JOIN classification AS rfs ON(rfs.no_classification = m.no_classification) ");
                query.Append("LEFT JOIN marque AS marque ON(marque.no_marque = m.no_marque) ");
                query.Append("LEFT JOIN collection AS col ON(col.no_collection = c.no_collection) ");
                query.Append("LEFT JOIN magasin AS mag ON(mag.no_magasin = a.no_magasin) ");
                // Same label choice as the article query.
                query.AppendFormat("LEFT JOIN etiquette AS et ON({0}) ", OptionsBon.PrintToEtqNo != null && OptionsBon.PrintToEtqNo != "" ? "et.no_etiquette = " + SqlLiteral(OptionsBon.PrintToEtqNo) : "et.no_etiquette = m.no_etiquette");

                // Explicit line ids restrict rows by the id column of the line table chosen above.
                // An empty No_Etiquette or NoFiltreMarque adds no extra condition.
                if (OptionsBon.Ligne != null)
                {
                    switch (OptionsBon.TypeMvt)
                    {
                        case MetierMvt.TypeRealMvt.commande_achat:
                            query.AppendFormat("WHERE l.no_ligcde IN({0}){1} ", StringSQL.GenerationIN(OptionsBon.Ligne), OptionsBon.No_Etiquette != "" ? " AND m.no_etiquette = " + SqlLiteral(OptionsBon.No_Etiquette) : "");
                            break;
                        case MetierMvt.TypeRealMvt.facture:
                        case MetierMvt.TypeRealMvt.reception:
                        case MetierMvt.TypeRealMvt.avoir:
                        case MetierMvt.TypeRealMvt.receptionf:
                            query.AppendFormat("WHERE l.no_ligmvt IN({0}){1} ", StringSQL.GenerationIN(OptionsBon.Ligne), OptionsBon.No_Etiquette != "" ? " AND m.no_etiquette = " + SqlLiteral(OptionsBon.No_Etiquette) : "");
                            break;
                        default:
                            query.AppendFormat("WHERE l.no_mvtlig IN({0}){1} ", StringSQL.GenerationIN(OptionsBon.Ligne), OptionsBon.No_Etiquette != "" ? " AND m.no_etiquette = " + SqlLiteral(OptionsBon.No_Etiquette) : "");
                            break;

                    }
                    if (OptionsBon.NoFiltreMarque != "")
                    {
                        query.AppendFormat(" AND m.no_marque = {0} ", SqlLiteral(OptionsBon.NoFiltreMarque));
                    }
                }
                else
                {
                    // Without ids, the saved XML filter decides which lines print. The filter
                    // component receives the query text built so far and the label-edition
                    // configuration for this movement type, and its SQL then becomes the WHERE
                    // clause. An empty filter throws instead of letting every line print.
                    Filters.FilterComponent Filter = new Filters.UserFilterComponent(SGBDM.ListeConnexions, CurrentUser.Params, "");
                    Filter.AddBuiltinCategories();
                    ConfigurationPlanche.AlterFilter(Filter, PlancheEtiquettes.TypePlanche.Etiquette_ligne_edition, OptionsBon.TypeMvt);

                    Filter.FilterQuery(query.ToString());

                    Filter.XMLFilter = OptionsBon.XmlFilter;
                    if (Filter.SQLFilter != "")
                    {
                        query.AppendFormat("WHERE ");
                        query.AppendFormat(Filter.SQLFilter);
                        query.AppendFormat(" ");
                    }
                    else
                    {
                        throw new UEG_Exception(16777369);
                    }
                }

                // Intercalaire order groups labels by document header, then line, then size order.
                if (OptionsBon.Intercalaire)
                {
                    query.Append(" ORDER BY e.code_ent, l.code_ligne, lt.ordre");
                }
                else
                {
                    query.Append(" ORDER BY ");
                    query.Append(GetOrderBy(OptionsBon));
                }

                SQLDirectReader ReaderDetails = new SQLDirectReader(SGBDM.ListeConnexions);
                ReaderDetails.RawTraitement += delegate(SQLDirectReader Reader)
                {
                    // Stockage du geqo
                    SQLDirectReader.GetGeqo(Reader, Reader.SQLConnection);
                    int GeqoOldValue = SQLDirectReader.Geqo_threshold;
                    // Same save, override and restore of the geqo threshold as in the article
                    // query, with a different value.
                    SQLDirectReader.SetGeqo(Reader, Reader.SQLConnection, 18);

                    SQLDirectReader _ReaderReqDetails = new SQLDirectReader(Reader.SQLConnection, query.ToString());
                    _ReaderReqDetails.DatasTraitment += delegate(SQLDirectReader Reader2, SQLReaderResult SqlDataResult)
                    {

                        while (SqlDataResult.DataReader.Read())
                        {
                            Reader.CancelCheck();

                            InfoEtiquetteEltron InfoModele = _ReadInfoModele(SqlDataResult);

                            // Quantity is read by name; a value of zero or less produces no row.
                            InfoModele.Qte = SqlDataResult.DataReader.GetInt32("qte");

                            if (InfoModele.Qte > 0)
                            {
                                res.Add(InfoModele);
                            }
                        }
                    };

                    _ReaderReqDetails.Execute(Reader);

                    // Remise du geqo
                    SQLDirectReader.SetGeqo(Reader, Reader.SQLConnection, GeqoOldValue);
                };
                ReaderDetails.Execute(Traitment);
            }
            // Returned empty, not null, when nothing matched.
            return res;
        }

        /// <summary>
        /// Dispatches on the row's lowercase label type. The octo+ layouts pause between their own
        /// copies and also return a delay for the pause after the row. An unlisted type writes
        /// nothing but still returns a delay. Any zero delay falls back to EltronDelay; for
        /// example, type 5 with EltronDelay5 at 0 waits EltronDelay.
        /// </summary>
        private int _PrintInfoModele(ContexteMetier ctx, InfoEtiquetteEltron InfoModele)
        {
            int delay = 0;
            switch (InfoModele.etiquette)
            {
                case "type 6":
                    this._Type6(InfoModele);
                    delay = ParamIDirect.OptionIDirect.EltronDelay;
                    break;
                case "type 5":
                    this._Type5(InfoModele);
                    delay = ParamIDirect.OptionIDirect.EltronDelay5;
                    break;
                case "type 7":
                    this._Type7(InfoModele);
                    delay = ParamIDirect.OptionIDirect.EltronDelay7;
                    break;
                case "type 1":
                    _Type1(InfoModele);
                    delay = ParamIDirect.OptionIDirect.EltronDelay1;
                    break;

                case "octo+ 1":
                    _Typeo1(ctx,InfoModele);
                    delay = ParamIDirect.OptionIDirect.EltronDelayo1;
                    break;
                case "octo+ 2":
                    _Typeo2(ctx, InfoModele);
                    delay = ParamIDirect.OptionIDirect.EltronDelayo2;
                    break;
                case "octo+ 3":
                    _Typeo3(ctx, InfoModele);
                    delay = ParamIDirect.OptionIDirect.EltronDelayo3;
                    break;
            }

            if (delay == 0)
                delay = ParamIDirect.OptionIDirect.EltronDelay;

            return delay;
        }

        /// <summary>
        /// Maps one result row by position, so both queries in LoadData must keep their column
        /// order. Positions 8, 11 and 12 are not stored directly but packed into Ligne_Info below.
        /// </summary>
        private static InfoEtiquetteEltron _ReadInfoModele(SQLReaderResult SqlDataResult)
        {
            InfoEtiquetteEltron InfoModele = new InfoEtiquetteEltron();
            InfoModele.Code_Modele = SqlDataResult.DataReader.GetString(0).Trim().ToUpper();
            InfoModele.LibelleModele = FormatString.Style(SqlDataResult.DataReader.GetString(1).Trim());
            InfoModele.LibelleCritere = FormatString.Style(SqlDataResult.DataReader.GetString(2).Trim());
            InfoModele.Niveau2 = FormatString.Style(SqlDataResult.DataReader.GetString(3).Trim());
            InfoModele.Niveau3 = FormatString.Style(SqlDataResult.DataReader.GetString(4).Trim());
            InfoModele.Taille = SqlDataResult.DataReader.GetString(5).Trim().ToUpper();
            InfoModele.Pv = SqlDataResult.DataReader.GetDecimal(6);
            // Barcodes shorter than 13 characters are zero-padded on the left, so 123456789
            // becomes 0000123456789; longer values are kept whole.
            InfoModele.Code_Barre = SqlDataResult.DataReader.GetString(7).Trim().PadLeft(13, '0');

            string marque = SqlDataResult.DataReader.GetString(9).Trim();
            string saison = SqlDataResult.DataReader.GetString(10).Trim();
            InfoModele.Marque = marque;
            InfoModele.Couleur = SqlDataResult.DataReader.GetString(15).Trim();
            InfoModele.CodeRef = SqlDataResult.DataReader.GetString(16).Trim();
            // Column 17 is an array read from its end: with six entries, index 4 feeds annee, 3
            // secteur and 1 classification. A shorter or null array leaves Secteur, TypeSaison and
            // Classification unset.
            object[] saisonCode = (object[])SqlDataResult.DataReader.GetValue(17);
            if (saisonCode != null && saisonCode.Length >= 6)
            {
                string annee = saisonCode[saisonCode.Length - 2].ToString().Trim();
                string secteur = saisonCode[saisonCode.Length - 3].ToString().Trim();
                string classification = saisonCode[saisonCode.Length - 5].ToString().Trim();
                InfoModele.Secteur = secteur;
                // Uses the full collection label; the four-character cut below applies only to
                // Ligne_Info.
                InfoModele.TypeSaison = annee + "/" + saison;
                InfoModele.Classification = classification;
            }

            InfoModele.GTIN = SqlDataResult.DataReader.GetString(18).Trim();
            InfoModele.no_dispotaille = SqlDataResult.DataReader.GetInt64(19);

            // Ligne_Info packs t_coderef, the first six characters of the brand, the first four of
            // the collection label, the encoded purchase price and the store code. For example,
            // brand ABCDEFGH becomes ABCDEF, a price of 12.90 is truncated to 12 before
            // PrixAchatCode encodes it, and store 7 prints as 007.
            marque = marque.Substring(0, Math.Min(6, marque.Length));
            saison = saison.Substring(0, Math.Min(4, saison.Length));
            InfoModele.Ligne_Info = String.Format("{0} {1} {2} {3}    {4:000}",
                                                    SqlDataResult.DataReader.GetString(8).Trim(),
                                                    marque,
                                                    saison,
                                                    ProcedureFormatage.PrixAchatCode(CurrentUser.Params, null, Math.Truncate(SqlDataResult.DataReader.GetDecimal(11)).ToString()),
                                                    SqlDataResult.DataReader.GetInt32(12));
            // Lowercased and trimmed so that 'Type 6 ' in the database matches the 'type 6' case
            // of _PrintInfoModele.
            InfoModele.etiquette = SqlDataResult.DataReader.GetString(13).ToLower().Trim();
            return InfoModele;
        }

        /// <summary>
        /// The first EPL label after _Print re-armed _FError writes the command; every later label
        /// in the run skips it.
        /// </summary>
        private void _ForceEuro()
        {
            if (_FError)
            {
                this.Write("oRE\n");
                _FError = false;
            }
        }

        /// <summary>
        /// Caps a field at 14 characters and marks a cut with a trailing dot: a 16-character value
        /// becomes its first 14 characters plus '.', 15 in total. Values of 14 characters or fewer
        /// pass unchanged.
        /// </summary>
        private string getMax(int Type, string donne)
        {
            if (donne.Length > 14)
                return (donne.Substring(0, 14) + (".")); 
            else
                return donne;
        }

        /// <summary>
        /// octo+ 1 layout in ZPL on a 638-dot-wide label. Each copy gets a fresh RFID value from
        /// CalculRFID, so no two copies are identical, and that value is both the QR code payload
        /// and the data written to the tag by ^RFW. After each copy, it waits EltronDelayo1 unless
        /// the copy was the last, flushes the port, and stops at the first port error.
        /// </summary>
        private void _Typeo1(ContexteMetier ctx, InfoEtiquetteEltron InfoModele)
        {
            for (int i = 0; i < InfoModele.Qte; i++)
            {
                InfoModele.RFID = CalculRFID(ctx, InfoModele.GTIN, InfoModele.no_dispotaille);
                StringBuilder etiquette = new StringBuilder();
                etiquette.AppendLine("^XA");
                etiquette.AppendLine("^POI");
                etiquette.AppendLine("^PW638");
                etiquette.AppendLine("^MMT");
                etiquette.AppendLine("^LS0");
                etiquette.AppendLine("^FT20,370^BQA,2,5");
                etiquette.AppendLine(String.Format(@"^FH\^FDLA,{0}^FS", InfoModele.RFID));
                etiquette.AppendLine("^FO15,10^GFA,00768,00768,00008,:Z64:" + Environment.NewLine + LOGO + ":A443");
                etiquette.AppendLine(@"^FT598,80^A0B,92,91^FH\^FD\15^FS");
                // Price with two decimals, formatted with the current culture rather than
                // _NumberFormatInfo.
                etiquette.AppendLine(@"^FT598,380^A0B,92,91^FB300,1,0,C" + String.Format(@"^FH\^FD{0}^FS", string.Format("{0:f2}", InfoModele.Pv)));
                etiquette.AppendLine(@"^FT205,480^A0B,87,86^FB450,1,0,R" + String.Format(@"^FH\^FD{0}^FS", getMax(2, InfoModele.Taille.ToUpper())));
                etiquette.AppendLine(@"^FT430,200^A@B,25,21,TT0003M_" + String.Format(@"^FH\^CI17^F8^FD{0}^FS^CI0", getMax(2, InfoModele.Code_Modele.ToUpper())));
                etiquette.AppendLine(@"^FT480,200^A@B,23,19,TT0003M_" + String.Format(@"^FH\^CI17^F8^FD{0}^FS^CI0", getMax(2, InfoModele.Couleur.ToUpper())));
                // Hyphens in the reference get spaces around them before the 14-character cap, so
                // a long reference is cut earlier.
                etiquette.AppendLine(@"^FT290,370^A@B,45,40,TT0003M_" + String.Format(@"^FH\^CI17^F8^FD{0}^FS^CI0", getMax(2, InfoModele.CodeRef.Replace("-", " - "))));
                etiquette.AppendLine(@"^FT380,200^A@B,31,25,TT0003M_" + String.Format(@"^FH\^CI17^F8^FD{0}^FS^CI0", getMax(2, InfoModele.Marque.ToUpper())));
                etiquette.AppendLine(@"^FT430,370^A@B,23,19,TT0003M_" + String.Format(@"^FH\^CI17^F8^FD{0}^FS^CI0", getMax(2, InfoModele.Secteur.ToUpper())));
                etiquette.AppendLine(@"^FT380,370^A@B,23,19,TT0003M_" + String.Format(@"^FH\^CI17^F8^FD{0}^FS^CI0", getMax(2, InfoModele.TypeSaison.ToUpper())));
                etiquette.AppendLine(@"^FT480,370^A@B,23,19,TT0003M_" + String.Format(@"^FH\^CI17^F8^FD{0}^FS^CI0", getMax(2, InfoModele.Classification.ToUpper())));
                etiquette.AppendLine(String.Format(@"^RFW,H^FD{0}^FS", InfoModele.RFID));
                etiquette.AppendLine("^PQ1,0,1,Y");
                etiquette.AppendLine("^XZ");

                this.Write(etiquette.ToString());
                if (i != InfoModele.Qte - 1)
                {
                    ctx.ProgressTraitment.CancelableSleep(ParamIDirect.OptionIDirect.EltronDelayo1);
                }
                this.Port.FlushBlock(ctx.ProgressTraitment, false);
                if (this.Port.IsErreur)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Same ZPL as octo+ 1; only the delay option used between copies differs.
        /// </summary>
        private void _Typeo2(ContexteMetier ctx, InfoEtiquetteEltron InfoModele)
        {
            for (int i = 0; i < InfoModele.Qte; i++)
            {
                InfoModele.RFID = CalculRFID(ctx, InfoModele.GTIN, InfoModele.no_dispotaille);
                StringBuilder etiquette = new StringBuilder();
                etiquette.AppendLine("^XA");
                etiquette.AppendLine("^POI");
                etiquette.AppendLine("^PW638");
                etiquette.AppendLine("^MMT");
                etiquette.AppendLine("^LS0");
                etiquette.AppendLine("^FT20,370^BQA,2,5");
                etiquette.AppendLine(String.Format(@"^FH\^FDLA,{0}^FS", InfoModele.RFID));
                etiquette.AppendLine("^FO15,10^GFA,00768,00768,00008,:Z64:" + Environment.NewLine + LOGO + ":A443");
                etiquette.AppendLine(@"^FT598,80^A0B,92,91^FH\^FD\15^FS");
                etiquette.AppendLine(@"^FT598,380^A0B,92,91^FB300,1,0,C" + String.Format(@"^FH\^FD{0}^FS", string.Format("{0:f2}", InfoModele.Pv)));
                etiquette.AppendLine(@"^FT205,480^A0B,87,86^FB450,1,0,R" + String.Format(@"^FH\^FD{0}^FS", getMax(2, InfoModele.Taille.ToUpper())));
                etiquette.AppendLine(@"^FT430,200^A@B,25,21,TT0003M_" + String.Format(@"^FH\^CI17^F8^FD{0}^FS^CI0", getMax(2, InfoModele.Code_Modele.ToUpper())));
                etiquette.AppendLine(@"^FT480,200^A@B,23,19,TT0003M_" + String.Format(@"^FH\^CI17^F8^FD{0}^FS^CI0", getMax(2, InfoModele.Couleur.ToUpper())));
                etiquette.AppendLine(@"^FT290,370^A@B,45,40,TT0003M_" + String.Format(@"^FH\^CI17^F8^FD{0}^FS^CI0", getMax(2, InfoModele.CodeRef.Replace("-", " - "))));
                etiquette.AppendLine(@"^FT380,200^A@B,31,25,TT0003M_" + String.Format(@"^FH\^CI17^F8^FD{0}^FS^CI0", getMax(2, InfoModele.Marque.ToUpper())));
                etiquette.AppendLine(@"^FT430,370^A@B,23,19,TT0003M_" + String.Format(@"^FH\^CI17^F8^FD{0}^FS^CI0", getMax(2, InfoModele.Secteur.ToUpper())));
                etiquette.AppendLine(@"^FT380,370^A@B,23,19,TT0003M_" + String.Format(@"^FH\^CI17^F8^FD{0}^FS^CI0", getMax(2, InfoModele.TypeSaison.ToUpper())));
                etiquette.AppendLine(@"^FT480,370^A@B,23,19,TT0003M_" + String.Format(@"^FH\^CI17^F8^FD{0}^FS^CI0", getMax(2, InfoModele.Classification.ToUpper())));
                etiquette.AppendLine(String.Format(@"^RFW,H^FD{0}^FS", InfoModele.RFID));
                etiquette.AppendLine("^PQ1,0,1,Y");
                etiquette.AppendLine("^XZ");

                this.Write(etiquette.ToString());
                if (i != InfoModele.Qte - 1)
                {
                    ctx.ProgressTraitment.CancelableSleep(ParamIDirect.OptionIDirect.EltronDelayo2);
                }
                this.Port.FlushBlock(ctx.ProgressTraitment, false);
                if (this.Port.IsErreur)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Smaller variant, 432 dots wide with a smaller QR module and fonts. It keeps the same
        /// per-copy RFID, delay, flush and error handling as octo+ 1, using EltronDelayo3.
        /// </summary>
        private void _Typeo3(ContexteMetier ctx, InfoEtiquetteEltron InfoModele)
        {
            for (int i = 0; i < InfoModele.Qte; i++)
            {
                InfoModele.RFID = CalculRFID(ctx, InfoModele.GTIN, InfoModele.no_dispotaille);

                StringBuilder etiquette = new StringBuilder();
                etiquette.AppendLine("^XA");
                etiquette.AppendLine("^POI");
                etiquette.AppendLine("^PW432");
                etiquette.AppendLine("^MMT");
                etiquette.AppendLine("^LS0");
                etiquette.AppendLine("^FT14,250^BQA,2,3");
                etiquette.AppendLine(String.Format(@"^FH\^FDLA,{0}^FS", InfoModele.RFID));

                etiquette.AppendLine("^FO10,7^GFA,00768,00768,00008,:Z64:" + Environment.NewLine + LOGO + ":A443");

                etiquette.AppendLine(@"^FT405,54^A0B,62,62^FH\^FD\15^FS");
                etiquette.AppendLine(@"^FT405,257^A0B,62,62^FB203,1,0,C" + String.Format(@"^FH\^FD{0}^FS", string.Format("{0:f2}", InfoModele.Pv)));
                etiquette.AppendLine(@"^FT139,320^A0B,59,58^FB300,1,0,R" + String.Format(@"^FH\^FD{0}^FS", getMax(3, InfoModele.Taille.ToUpper())));
                etiquette.AppendLine(@"^FT291,135^A@B,17,14,TT0003M_" + String.Format(@"^FH\^CI17^F8^FD{0}^FS^CI0", getMax(3, InfoModele.Code_Modele.ToUpper())));
                etiquette.AppendLine(@"^FT325,135^A@B,16,13,TT0003M_" + String.Format(@"^FH\^CI17^F8^FD{0}^FS^CI0", getMax(3, InfoModele.Couleur.ToUpper())));
                etiquette.AppendLine(@"^FT196,250^A@B,30,27,TT0003M_" + String.Format(@"^FH\^CI17^F8^FD{0}^FS^CI0", getMax(3, InfoModele.CodeRef.Replace("-", " - "))));

                etiquette.AppendLine(@"^FT257,135^A@B,21,17,TT0003M_" + String.Format(@"^FH\^CI17^F8^FD{0}^FS^CI0", getMax(3, InfoModele.Marque.ToUpper())));
                etiquette.AppendLine(@"^FT291,250^A@B,16,13,TT0003M_" + String.Format(@"^FH\^CI17^F8^FD{0}^FS^CI0", getMax(3, InfoModele.Secteur.ToUpper())));
                etiquette.AppendLine(@"^FT257,250^A@B,16,13,TT0003M_" + String.Format(@"^FH\^CI17^F8^FD{0}^FS^CI0", getMax(3, InfoModele.TypeSaison.ToUpper())));
                etiquette.AppendLine(@"^FT325,250^A@B,16,13,TT0003M_" + String.Format(@"^FH\^CI17^F8^FD{0}^FS^CI0", getMax(3, InfoModele.Classification.ToUpper())));
                etiquette.AppendLine(String.Format(@"^RFW,H^FD{0}^FS", InfoModele.RFID));

                etiquette.AppendLine("^PQ1,0,1,Y");
                etiquette.AppendLine("^XZ");

                this.Write(etiquette.ToString());
                if (i != InfoModele.Qte - 1)
                {
                    ctx.ProgressTraitment.CancelableSleep(ParamIDirect.OptionIDirect.EltronDelayo3);
                }
                this.Port.FlushBlock(ctx.ProgressTraitment, false);
                if (this.Port.IsErreur)
                {
                    break;
                }
            }

        }

        /// <summary>
        /// Reserves a new serial through the replicator and turns it into a hex EPC string. The
        /// insert into serialrfid carries nur, gtin, the store, no_dispotaille and a magic field,
        /// with an AutoCode on gtin and nur. The first magic value returned, shifted right by 14
        /// bits, is added to NUR shifted left by 24 bits. For example, NUR 3 and value 81920 give
        /// 81920 &gt;&gt; 14 = 5 and 3 &lt;&lt; 24 = 50331648, so the serial is 50331653.
        /// </summary>
        public string CalculRFID(ContexteMetier ctx, string gtin, long no_dispotaille)
        {
            // Génère le champ magic RFID
            MagicField magicRfid = new MagicField("serialrfid");

            // Prépare l'instruction d'insertion
            Instruction ins = new InsInsertMagic("serialrfid",
                new Field[] {
                    new Field("nur", ctx.NUR),
                    new Field("gtin", gtin), 
                    new Field("no_magasin", ctx.RepNoMagasin), 
                    new Field("no_dispotaille", no_dispotaille),
                    magicRfid },
                new AutoCalCul[] { new AutoCode("serialrfid", "gtin", "nur", "") });

            NoReturns retours = ctx.SendToReplicateur(ins, RepCommon.Constantes.RepPriorities.Normale, RepCommon.Constantes.JobTypes.Standard, null, false);

            // No reply or no magic value means no serial was reserved; throwing here ends the
            // octo+ loop before a label is written without one.
            if (retours == null || retours.ListMagic.Count == 0)
            {
                throw new Exception("Erreur de génération du code RFID");
            }

            long compteur = Convert.ToInt64(retours.ListMagic[0].Valeur) >> 14;
            // NUR is widened to 64 bits before the shift; as an int, NUR 200 shifted by 24 would
            // exceed Int32.MaxValue.
            string SerialNumber = ((((System.Int64)ctx.NUR) << 24) + compteur).ToString();

            // BitConverter.ToString produces pairs like AB-CD, so removing the dashes leaves a
            // plain uppercase hex string, the form the ZPL layouts send.
            return BitConverter.ToString(Ean13.GenerateEPCRFIDCode(gtin, SerialNumber)).Replace("-", "");
        }

        /// <summary>
        /// Type 1 EPL layout. Offsets come from EltronX1 and EltronY1, each falling back to the
        /// general EltronX or EltronY when zero. N starts a fresh image and P prints Qte copies at
        /// once, so one write covers the whole quantity, unlike octo+.
        /// </summary>
        private void _Type1(InfoEtiquetteEltron InfoModele)
        {
            int addX = ParamIDirect.OptionIDirect.EltronX1;
            int addY1 = ParamIDirect.OptionIDirect.EltronY1;
            if (ParamIDirect.OptionIDirect.EltronX1 == 0)
                addX = ParamIDirect.OptionIDirect.EltronX;
            if (ParamIDirect.OptionIDirect.EltronY1 == 0)
                addY1 = ParamIDirect.OptionIDirect.EltronY;

            this.Write("N\nD15\n");
            this._ForceEuro();
            this.Write(String.Format("A{0},{1},2,3,1,1,N,\"{2}\"\n", addX + 380, addY1 + 32, InfoModele.Code_Modele));
            // The text command is left open after its last comma; FormatPV must follow at once to
            // write the quoted price and the line end.
            this.Write(String.Format("A{0},{1},2,4,1,1,N,", addX + 100, addY1 + 32)); this.FormatPV(InfoModele.Pv);
            this.Write(String.Format("P{0}\n", InfoModele.Qte));
        }

        /// <summary>
        /// Type 5: model code, price and an E30 barcode from Code_Barre. Offsets come from EltronX5
        /// and EltronY5 with the same zero fallback; for example, EltronX5 at 0 and EltronX at 10
        /// put the code at x 290.
        /// </summary>
        private void _Type5(InfoEtiquetteEltron InfoModele)
        {
            int addX = ParamIDirect.OptionIDirect.EltronX5;
            int addY1 = ParamIDirect.OptionIDirect.EltronY5;
            if (ParamIDirect.OptionIDirect.EltronX5 == 0)
                addX = ParamIDirect.OptionIDirect.EltronX;
            if (ParamIDirect.OptionIDirect.EltronY5 == 0)
                addY1 = ParamIDirect.OptionIDirect.EltronY;

            this.Write("N\nD15\n");
            this._ForceEuro();
            this.Write(String.Format("A{0},{1},2,3,1,1,N,\"{2}\"\n", addX + 280, addY1 + 100, InfoModele.Code_Modele));
            this.Write(String.Format("A{0},{1},2,1,2,2,N,", addX + 220, addY1 + 80)); this.FormatPV(InfoModele.Pv);
            this.Write(String.Format("B{0},{1},2,E30,2,1,40,B,\"{2}\"\n", addX + 280, addY1 + 55, InfoModele.Code_Barre));
            this.Write(String.Format("P{0}\n", InfoModele.Qte));
        }

        /// <summary>
        /// Type 6 always uses the general EltronX and EltronY offsets. It prints the fullest
        /// layout: Ligne_Info, the model labels, size, price and a taller barcode.
        /// </summary>
        private void _Type6(InfoEtiquetteEltron InfoModele)
        {
            int addX = ParamIDirect.OptionIDirect.EltronX;
            int addY1 = ParamIDirect.OptionIDirect.EltronY;

            this.Write("N\nD15\n");
            this._ForceEuro();
            this.Write(String.Format("A{0},{1},2,1,1,1,N,\"{2}\"\n", addX + 340, addY1 + 260, InfoModele.Ligne_Info));
            this.Write(String.Format("A{0},{1},2,3,1,1,N,\"{2}\"\n", addX + 340, addY1 + 246, InfoModele.Code_Modele));
            this.Write(String.Format("A{0},{1},2,2,1,1,N,\"{2}\"\n", addX + 340, addY1 + 224, InfoModele.LibelleModele));
            this.Write(String.Format("A{0},{1},2,2,1,1,N,\"{2}\"\n", addX + 340, addY1 + 206, InfoModele.Niveau2));
            this.Write(String.Format("A{0},{1},2,3,1,1,N,\"{2}\"\n", addX + 190, addY1 + 206, InfoModele.Niveau3));
            this.Write(String.Format("A{0},{1},2,2,1,1,N,\"{2}\"\n", addX + 340, addY1 + 188, InfoModele.LibelleCritere));
            this.Write(String.Format("A{0},{1},2,3,2,2,N,", addX + 260, addY1 + 170)); this.FormatPV(InfoModele.Pv);
            this.Write(String.Format("A{0},{1},2,2,2,2,N,\"{2}\"\n", addX + 340, addY1 + 170, InfoModele.Taille));
            this.Write(String.Format("B{0},{1},2,E30,2,1,80,B,\"{2}\"\n", addX + 270, addY1 + 106, InfoModele.Code_Barre));
            this.Write(String.Format("P{0}\n", InfoModele.Qte));
        }

        /// <summary>
        /// Type 7 prints the type 6 fields without LibelleCritere in a shorter layout, with offsets
        /// from EltronX7 and EltronY7 and the same zero fallback.
        /// </summary>
        private void _Type7(InfoEtiquetteEltron InfoModele)
        {
            int addX = ParamIDirect.OptionIDirect.EltronX7;
            int addY1 = ParamIDirect.OptionIDirect.EltronY7;
            if (ParamIDirect.OptionIDirect.EltronX7 == 0)
                addX = ParamIDirect.OptionIDirect.EltronX;
            if (ParamIDirect.OptionIDirect.EltronY7 == 0)
                addY1 = ParamIDirect.OptionIDirect.EltronY;

            this.Write("N\nD15\n");
            this._ForceEuro();
            this.Write(String.Format("A{0},{1},2,1,1,1,N,\"{2}\"\n", addX + 340, addY1 + 170, InfoModele.Ligne_Info));
            this.Write(String.Format("A{0},{1},2,3,1,1,N,\"{2}\"\n", addX + 340, addY1 + 154, InfoModele.Code_Modele));
            this.Write(String.Format("A{0},{1},2,2,1,1,N,\"{2}\"\n", addX + 340, addY1 + 134, InfoModele.Niveau2));
            this.Write(String.Format("A{0},{1},2,2,1,1,N,\"{2}\"\n", addX + 190, addY1 + 134, InfoModele.Niveau3));
            this.Write(String.Format("A{0},{1},2,2,1,1,N,\"{2}\"\n", addX + 340, addY1 + 116, InfoModele.LibelleModele));
            this.Write(String.Format("A{0},{1},2,3,2,2,N,\"{2}\"\n", addX + 340, addY1 + 100, InfoModele.Taille));
            this.Write(String.Format("A{0},{1},2,3,2,2,N,", addX + 200, addY1 + 100)); this.FormatPV(InfoModele.Pv);
            this.Write(String.Format("B{0},{1},2,E30,2,1,46,B,\"{2}\"\n", addX + 260, addY1 + 61, InfoModele.Code_Barre));
            this.Write(String.Format("P{0}\n", InfoModele.Qte));
        }

        /// <summary>
        /// Writes the quoted price and currency that close an open EPL text command. The number
        /// uses _NumberFormatInfo and is padded to 8 minus the symbol length, so a one-character
        /// symbol leaves 7 for the number. The euro sign is sent as the single byte 213; any other
        /// symbol is written as text.
        /// </summary>
        private void FormatPV(decimal PV)
        {
            string Devise = _NumberFormatInfo.CurrencySymbol.Trim();
            string s = FormatString.PadLeft(String.Format("{0}", String.Format(_NumberFormatInfo, "{0:n}", PV).Trim()), 8 - Devise.Length);

            this.Write(String.Format("\"{0}", s));
            if (Devise == "€")
                this.Write((byte)213);
            else
                this.Write(Devise);
            this.Write("\"\n");
        }

        #endregion
    }
}
