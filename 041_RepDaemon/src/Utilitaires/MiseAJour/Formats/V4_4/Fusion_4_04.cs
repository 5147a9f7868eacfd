/*
 * Merges duplicate rows in the niveau1–4 and categorie1–4 label tables, where a duplicate is a row
 * whose libelle ends in '!'. Each such row is first renamed without its '!'. Where that rename
 * throws, its references move to the row whose libelle equals the trimmed label in lowercase, and
 * the merge cascades down through modele, critmod and article into their dependent tables. Where
 * repointing goes through _UpdateErreur, rows whose update throws are collected and merged one
 * level further down. Each merged id is recorded in mappage as an old/new pair for its table, and
 * the emptied row is then deleted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4_4
{
    using RepGestionSQL;
    using TemplateObjet;

    internal class Fusion_4_04 : ConversionTable
    {
        protected override string Table { get { return "fusion"; } }
        protected override decimal Version { get { return 4.04M; } }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // There are eight progress steps, one per level table and one per category table.
            // Levels run first, so by the time the category step compares no_niveau1..4 between
            // critmod rows, those ids have already been merged.
            Progress.Todo = 8;

            // When CurrentVersion is zero, nothing is merged and Progress.Done stays at 0 of 8.
            if (CurrentVersion == decimal.Zero)
                return;

            // Corriger les niveaux
            _Niveau(ConversionTraitment, 1);
            // Done is bumped after each table, so progress advances by one eighth per niveau or
            // categorie table.
            Progress.Done++;
            _Niveau(ConversionTraitment, 2);
            Progress.Done++;
            _Niveau(ConversionTraitment, 3);
            Progress.Done++;
            _Niveau(ConversionTraitment, 4);
            Progress.Done++;

            // Corriger les categories
            _Categorie(ConversionTraitment, 1);
            Progress.Done++;
            _Categorie(ConversionTraitment, 2);
            Progress.Done++;
            _Categorie(ConversionTraitment, 3);
            Progress.Done++;
            _Categorie(ConversionTraitment, 4);
            Progress.Done++;
        }

        /// <summary>
        /// Uses the same two-pass scheme as _Niveau on categorieN, but here models are the rows
        /// that reference the category.
        /// </summary>
        private void _Categorie(ProgressTraitment ConversionTraitment, int Niveau)
        {
            string TableCategorie = "categorie" + Niveau.ToString();

            // For Niveau 2 this reads as: SELECT no_categorie2 FROM categorie2 WHERE libelle like
            // '%!'.
            List<string> list = _ReadList(ConversionTraitment, string.Format("SELECT no_{0} FROM {0} WHERE libelle like '%!'", TableCategorie));

            // on supprime les ! dans la table catégorie a fusionner.
            list = _UpdateErreur(string.Format("UPDATE {0} SET libelle = rtrim(libelle , '!') WHERE no_{0} = {1}", TableCategorie, "{0}"), list);

            list = _CategorieFusion(ConversionTraitment, TableCategorie, list);
        }

        /// <summary>
        /// Handles one niveauN table: rows ending in '!' are renamed in place, and only the ids
        /// whose rename threw go on to _NiveauFusion.
        /// </summary>
        private void _Niveau(ProgressTraitment ConversionTraitment, int Niveau)
        {
            string TableNiveau = "niveau" + Niveau.ToString();

            // Passing "{0}" as a format argument leaves a literal placeholder in the result, so
            // the rename becomes a template such as "... WHERE no_niveau1 = {0}" that
            // _UpdateErreur fills in per id.
            List<string> list = _ReadList(ConversionTraitment, string.Format("SELECT no_{0} FROM {0} WHERE libelle like '%!'", TableNiveau));

            // on supprime les ! dans la table niveau a fusionner.
            list = _UpdateErreur(string.Format("UPDATE {0} SET libelle = rtrim(libelle , '!') WHERE no_{0} = {1}", TableNiveau, "{0}"), list);

            // list now holds only the ids whose rename threw; ids renamed successfully keep their
            // row and need no merge.
            list = _NiveauFusion(ConversionTraitment, TableNiveau, list);
        }

        /// <summary>
        /// Lecture et correction des tables de catégories
        /// </summary>
        /// <param name="ConversionTraitment"></param>
        /// <param name="Table"></param>
        /// <param name="List"></param>
        private List<string> _CategorieFusion(ProgressTraitment ConversionTraitment, string Table, List<string> List)
        {
            if (List.Count > 0)
            {
                // For each duplicate category, its models are moved, any colliding models are
                // merged, and then the category is recorded and deleted.
                foreach (string oldnum in List)
                {
                    // Lists the models still pointing at the duplicate category, read before any
                    // repointing.
                    List<string> listModele = _ReadList(ConversionTraitment, string.Format("SELECT no_modele FROM modele WHERE no_{0} = {1}", Table, oldnum));

                    // The target is the row whose libelle equals the duplicate's label with the
                    // trailing '!' removed and lowercased, e.g. 'Robe!' resolves to the row
                    // labelled 'robe'. _ReadQuery gives "" when no such row exists.
                    string newnum = _ReadQuery(ConversionTraitment, string.Format("SELECT no_{0} FROM {0} WHERE libelle = lower((SELECT rtrim(libelle , '!') FROM {0} WHERE no_{0} = {1}))", Table, oldnum));

                    List<string> listErreur;

                    // on met à jour les tables en destination, puis on test la cohérences
                    listErreur = _UpdateErreur(string.Format("UPDATE modele SET no_{0} = {1} WHERE no_modele = {2}", Table, newnum, "{0}"), listModele);

                    // Only models whose repointing threw reach this loop. Each is paired with a
                    // model under newnum that has the same code_modele, the same other three
                    // categories, no_marque and no_sous_famille.
                    foreach (string oldModele in listErreur)
                    {
                        StringBuilder Query = new StringBuilder();

                        Query.AppendFormat("SELECT no_modele FROM modele WHERE no_{0} = {1} AND code_modele = (SELECT code_modele FROM modele WHERE no_modele = {2})", Table, newnum, oldModele);

                        // The category being merged is skipped here because the first clause
                        // already fixes it to newnum; for categorie2, the query compares
                        // categorie1, 3 and 4.
                        if (Table != "categorie1")
                            Query.AppendFormat(" AND no_categorie1 = (SELECT no_categorie1 FROM modele WHERE no_modele = {0})", oldModele);

                        if (Table != "categorie2")
                            Query.AppendFormat(" AND no_categorie2 = (SELECT no_categorie2 FROM modele WHERE no_modele = {0})", oldModele);

                        if (Table != "categorie3")
                            Query.AppendFormat(" AND no_categorie3 = (SELECT no_categorie3 FROM modele WHERE no_modele = {0})", oldModele);

                        if (Table != "categorie4")
                            Query.AppendFormat(" AND no_categorie4 = (SELECT no_categorie4 FROM modele WHERE no_modele = {0})", oldModele);

                        Query.AppendFormat(" AND no_marque = (SELECT no_marque FROM modele WHERE no_modele = {0})", oldModele);
                        Query.AppendFormat(" AND no_sous_famille = (SELECT no_sous_famille FROM modele WHERE no_modele = {0})", oldModele);

                        // Takes the first matching model id, or "" if none matches.
                        string newModele = _ReadQuery(ConversionTraitment, Query.ToString());

                        // un modele identique existe, donc potentilelle fusion.
                        List<string> listeCritmod = _ReadList(ConversionTraitment, string.Format("SELECT no_critmod FROM critmod WHERE no_modele = {0}", oldModele));

                        // The old model's critmod rows move to newModele; the rows whose update
                        // throws are merged below.
                        List<string> ErreurCritmod = _UpdateErreur(string.Format("UPDATE critmod SET no_modele = {0} WHERE no_critmod = {1}", newModele, "{0}"), listeCritmod);

                        // Builds the search template for the counterpart critmod under newModele:
                        // one with the same no_niveau1..4 as critmod {0}. Each {0} is filled with
                        // the old critmod id inside _FusionCritmod.
                        Query = new StringBuilder();
                        Query.AppendFormat("SELECT no_critmod FROM critmod WHERE no_modele = {0}", newModele);
                        Query.AppendFormat(" AND no_niveau1 = (SELECT no_niveau1 FROM critmod WHERE no_critmod = {0})", "{0}");
                        Query.AppendFormat(" AND no_niveau2 = (SELECT no_niveau2 FROM critmod WHERE no_critmod = {0})", "{0}");
                        Query.AppendFormat(" AND no_niveau3 = (SELECT no_niveau3 FROM critmod WHERE no_critmod = {0})", "{0}");
                        Query.AppendFormat(" AND no_niveau4 = (SELECT no_niveau4 FROM critmod WHERE no_critmod = {0})", "{0}");
                        // on test les critmod modifiés pour vérifier si fusion.
                        _FusionCritmod(ConversionTraitment, ErreurCritmod, Query.ToString());

                        // thememodele rows are addressed by no_theme together with the model, so
                        // it uses the overload that takes an extra key column. The other three
                        // tables are addressed by their own no_<table> id.
                        _Forcefusion(ConversionTraitment, "thememodele", "no_theme", "modele", oldModele, newModele);
                        _Forcefusion(ConversionTraitment, "si_modele", "modele", oldModele, newModele);
                        _Forcefusion(ConversionTraitment, "si_userrating", "modele", oldModele, newModele);
                        _Forcefusion(ConversionTraitment, "historique", "modele", oldModele, newModele);

                        // Recorded before the delete, as the pair (old, new) for table 'modele'.
                        _InsertMappage(ConversionTraitment, "modele", newModele, oldModele);

                        // suppression du modèle inutile.
                        SQLExecute(string.Format("DELETE FROM modele WHERE no_modele = {0}", oldModele));
                    }

                    // on enregistre la correction.
                    _InsertMappage(ConversionTraitment, Table, newnum, oldnum);

                    // suppression de la catégorie inutile
                    SQLExecute(string.Format("DELETE FROM {0} WHERE no_{0} = {1}", Table, oldnum));
                }
            }
            return null;
        }

        /// <summary>
        /// Lecture et correction des tables de niveaux et appel des fusions.
        /// </summary>
        /// <param name="ConversionTraitment"></param>
        /// <param name="Table"></param>
        /// <param name="List"></param>
        private List<string> _NiveauFusion(ProgressTraitment ConversionTraitment, string Table, List<string> List)
        {
            if (List.Count > 0)
            {
                // For each duplicate level, its critmod rows are moved, colliding ones are merged,
                // and then the level is recorded and deleted.
                foreach (string oldnum in List)
                {
                    // Lists the critmod rows that use the duplicate level.
                    List<string> listeCritmod = _ReadList(ConversionTraitment, string.Format("SELECT no_critmod FROM critmod WHERE no_{0} = {1}", Table, oldnum));

                    // Uses the same target rule as for categories: the row whose libelle equals
                    // the trimmed label in lowercase.
                    string newnum = _ReadQuery(ConversionTraitment, string.Format("SELECT no_{0} FROM {0} WHERE libelle = lower((SELECT rtrim(libelle , '!') FROM {0} WHERE no_{0} = {1}))", Table, oldnum));

                    List<string> listErreur;

                    // on met à jour les tables en destination, puis on test la cohérences
                    listErreur = _UpdateErreur(string.Format("UPDATE critmod SET no_{0} = {1} WHERE no_critmod = {2}", Table, newnum, "{0}"), listeCritmod);

                    StringBuilder Query = new StringBuilder();
                    // Builds a template that matches a critmod already on newnum with the same
                    // no_modele and the same other three niveau values as critmod {0}; for
                    // niveau3, it compares niveau1, 2 and 4.
                    Query.AppendFormat("SELECT no_critmod FROM critmod WHERE no_{0} = {1} AND no_modele = (SELECT no_modele FROM critmod WHERE no_critmod = {2})", Table, newnum, "{0}");

                    if (Table != "niveau1")
                        Query.AppendFormat(" AND no_niveau1 = (SELECT no_niveau1 FROM critmod WHERE no_critmod = {0})", "{0}");

                    if (Table != "niveau2")
                        Query.AppendFormat(" AND no_niveau2 = (SELECT no_niveau2 FROM critmod WHERE no_critmod = {0})", "{0}");

                    if (Table != "niveau3")
                        Query.AppendFormat(" AND no_niveau3 = (SELECT no_niveau3 FROM critmod WHERE no_critmod = {0})", "{0}");

                    if (Table != "niveau4")
                        Query.AppendFormat(" AND no_niveau4 = (SELECT no_niveau4 FROM critmod WHERE no_critmod = {0})", "{0}");

                    // on test les critmod modifiés pour vérifier si fusion.
                    _FusionCritmod(ConversionTraitment, listErreur, Query.ToString());

                    // on enregistre la correction.
                    _InsertMappage(ConversionTraitment, Table, newnum, oldnum);

                    // suppression du niveau inutile
                    SQLExecute(string.Format("DELETE FROM {0} WHERE no_{0} = {1}", Table, oldnum));
                }
            }
            return null;
        }

        /// <summary>
        /// Merges each critmod in ListCritmod into the one found by QueryRecherche. Its articles
        /// are moved or summed into matching articles, its dependent rows are repointed, and then
        /// the old critmod is recorded in mappage and deleted.
        /// </summary>
        private void _FusionCritmod(ProgressTraitment ConversionTraitment, List<string> ListCritmod, string QueryRecherche)
        {
            foreach (string oldnum in ListCritmod)
            {
                // newnum is the first match of the template with every {0} set to oldnum, or ""
                // when nothing matches.
                string newnum = _ReadQuery(ConversionTraitment, string.Format(QueryRecherche, oldnum));

                // Lists the articles of the old critmod before any of them is moved.
                List<string> listeArticle = _ReadList(ConversionTraitment, string.Format("SELECT no_article FROM article WHERE no_critmod = {0}", oldnum));

                // Articles are moved one by one; those whose update throws stay on oldnum and are
                // collected in ListArticleErreur.
                List<string> ListArticleErreur = _UpdateErreur(string.Format("UPDATE article SET no_critmod = {0} WHERE  no_article = {1}", newnum, "{0}"), listeArticle);

                // on force la fusion article tre différentes tables.
                StringBuilder Query = new StringBuilder();
                // Moved articles already carry newnum, so this join pairs only the articles left
                // on oldnum with the article under newnum that has the same no_magasin and
                // no_libtaille. The old quantities and amounts are then added into the kept
                // article.
                Query.Append("UPDATE article AS a SET ");
                Query.Append("cde = a.cde + COALESCE(a1.cde, 0), ");
                Query.Append("std = a.std  + COALESCE(a1.std, 0), ");
                Query.Append("qlv = a.qlv + COALESCE(a1.qlv, 0), ");
                Query.Append("qrc  = a.qrc + COALESCE(a1.qrc, 0), ");
                Query.Append("qrd = a.qrd + COALESCE(a1.qrd, 0), ");
                Query.Append("qvt = a.qvt + COALESCE(a1.qvt, 0), ");
                Query.Append("qvs = a.qvs + COALESCE(a1.qvs, 0), ");
                Query.Append("qsm = a.qsm + COALESCE(a1.qsm, 0), ");
                Query.Append("qrev = a.qrev + COALESCE(a1.qrev, 0), ");
                Query.Append("qloc = a.qloc + COALESCE(a1.qloc, 0), ");
                Query.Append("qret = a.qret + COALESCE(a1.qret, 0), ");
                Query.Append("qtraem = a.qtraem + COALESCE(a1.qtraem, 0), ");
                Query.Append("qtrarep = a.qtrarep + COALESCE(a1. qtrarep, 0), ");
                Query.Append("qcim  = a.qcim + COALESCE(a1.qcim , 0), ");
                Query.Append("qcip  = a.qcip + COALESCE(a1.qcip , 0), ");
                Query.Append("canet = a.canet + COALESCE(a1.canet, 0), ");
                Query.Append("paht = a.paht + COALESCE(a1.paht, 0), ");
                Query.Append("catheo = a.catheo + COALESCE(a1.catheo, 0), ");
                // pamp becomes the stock-weighted mean through SDIV: a kept pamp of 10 with stock
                // 4 and an old pamp of 20 with stock 1 give (40 + 20) / 5 = 12.
                Query.Append("pamp = SDIV(a.pamp * a.stock + COALESCE(a1.pamp * a1.stock, 0), a.stock + COALESCE(a1.stock, 0)), ");
                // The dates widen to the earliest first sale and the latest last sale; COALESCE
                // keeps the kept article's own date when the old one is null.
                Query.Append("premiere_date_vte = least(a.premiere_date_vte, COALESCE(a1.premiere_date_vte, a.premiere_date_vte)), ");
                Query.Append("derniere_date_vte  = greatest(a.derniere_date_vte, COALESCE(a1.derniere_date_vte, a.derniere_date_vte)) ");
                Query.Append("FROM article AS a1 ");
                Query.AppendFormat("WHERE a1.no_critmod = {0} AND a1.no_magasin = a.no_magasin AND a1.no_libtaille = a.no_libtaille AND a.no_critmod = {1}", oldnum, newnum);

                // This must run before the loop below deletes the old articles, because it reads
                // their values.
                SQLExecute(Query.ToString());

                // on test les articles modifiés pour vérifier si fusion (erreur d'unicité taille magasin).
                // il faut donc forcer la table article pour garder des prix cohérents (pamp).
                foreach (string s_no_article in ListArticleErreur)
                {
                    // Lecture du no_article de destination.
                    string no_article_new = _ReadQuery(ConversionTraitment, string.Format("SELECT a1.no_article FROM article AS a LEFT JOIN article AS a1 ON(a1.no_libtaille= a.no_libtaille AND a1.no_magasin = a.no_magasin AND a1.no_critmod = {0}) WHERE a.no_article = {1}", newnum, s_no_article));

                    // These six tables are repointed to the kept article before the delete at the
                    // end of this loop, so none of their rows still refers to the removed article.
                    SQLExecute(string.Format("UPDATE detmvt SET no_article = {0} WHERE no_article = {1}", no_article_new, s_no_article));
                    SQLExecute(string.Format("UPDATE detcde SET no_article = {0} WHERE no_article = {1}", no_article_new, s_no_article));
                    SQLExecute(string.Format("UPDATE detvte SET no_article = {0} WHERE no_article = {1}", no_article_new, s_no_article));
                    SQLExecute(string.Format("UPDATE mvtdet SET no_article = {0} WHERE no_article = {1}", no_article_new, s_no_article));
                    SQLExecute(string.Format("UPDATE si_detcdecli SET no_article = {0} WHERE no_article = {1}", no_article_new, s_no_article));
                    SQLExecute(string.Format("UPDATE dettar SET no_article = {0} WHERE no_article = {1}", no_article_new, s_no_article));

                    // These tables go through _Forcefusion, so a row that cannot be repointed is
                    // deleted instead of staying on the old article.
                    _Forcefusion(ConversionTraitment, "invarticle", "article", s_no_article, no_article_new);
                    _Forcefusion(ConversionTraitment, "pamonnaies", "article", s_no_article, no_article_new);
                    _Forcefusion(ConversionTraitment, "alerte_article", "article", s_no_article, no_article_new);
                    _Forcefusion(ConversionTraitment, "soldeprix", "article", s_no_article, no_article_new);
                    _Forcefusion(ConversionTraitment, "lotprix", "article", s_no_article, no_article_new);

                    // Records the article pair before the duplicate article is removed.
                    _InsertMappage(ConversionTraitment, "article", no_article_new, s_no_article);

                    // suppression de l'article en double.
                    SQLExecute(string.Format("DELETE FROM article WHERE no_article = {0}", s_no_article));
                }

                // Line tables that reference the old critmod are repointed directly with
                // SQLExecute, without going through _UpdateErreur.
                SQLExecute(string.Format("UPDATE ligmvt SET no_critmod = {0} WHERE no_critmod = {1}", newnum, oldnum));
                SQLExecute(string.Format("UPDATE ligcde SET no_critmod = {0} WHERE no_critmod = {1}", newnum, oldnum));
                SQLExecute(string.Format("UPDATE mvtlig SET no_critmod = {0} WHERE no_critmod = {1}", newnum, oldnum));
                SQLExecute(string.Format("UPDATE detvte SET no_critmod = {0} WHERE no_critmod = {1}", newnum, oldnum));
                SQLExecute(string.Format("UPDATE critcode SET no_critmod = {0} WHERE no_critmod = {1}", newnum, oldnum));
                SQLExecute(string.Format("UPDATE si_ligcdecli SET no_critmod = {0} WHERE no_critmod = {1}", newnum, oldnum));

                // The kept critmod inherits the old no_sequencephoto only when reading its own
                // value gives an empty string.
                if (_ReadQuery(ConversionTraitment, string.Format("SELECT no_sequencephoto FROM critmod WHERE no_critmod = {0}", newnum)) == string.Empty)
                    SQLExecute(string.Format("UPDATE critmod AS c1 SET no_sequencephoto = (SELECT no_sequencephoto FROM critmod AS c2 WHERE c2.no_critmod = {0}) WHERE c1.no_critmod = {1}", oldnum, newnum));

                // Forcer la fusion.
                _Forcefusion(ConversionTraitment, "location", "critmod", oldnum, newnum);
                // As above, a row in any of these tables whose repointing throws is deleted.
                _Forcefusion(ConversionTraitment, "invcritmod", "critmod", oldnum, newnum);
                _Forcefusion(ConversionTraitment, "si_critmod", "critmod", oldnum, newnum);
                _Forcefusion(ConversionTraitment, "lot", "critmod", oldnum, newnum);
                _Forcefusion(ConversionTraitment, "lotcomposant", "critmod", oldnum, newnum);
                _Forcefusion(ConversionTraitment, "cp_param", "critmod", oldnum, newnum);
                _Forcefusion(ConversionTraitment, "prioreappro", "critmod", oldnum, newnum);


                // Recorded before the old critmod is deleted, as the pair (old, new) for table
                // 'critmod'.
                _InsertMappage(ConversionTraitment, "critmod", newnum, oldnum);

                // suppression du critmod en double.
                SQLExecute(string.Format("DELETE FROM critmod WHERE no_critmod = {0}", oldnum));
            }
        }

        /// <summary>
        /// Force la fusion en supprimant les doublons.
        /// </summary>
        /// <param name="Table"></param>
        /// <param name="TableRef"></param>
        /// <param name="OldNo"></param>
        /// <param name="NewNo"></param>
        private void _Forcefusion(ProgressTraitment ConversionTraitment, string Table, string TableRef, string OldNo, string NewNo)
        {
            // Lists the ids of rows referencing OldNo; for ("lot", "critmod") the query is SELECT
            // no_lot FROM lot WHERE no_critmod = OldNo.
            List<string> list = _ReadList(ConversionTraitment, string.Format("SELECT no_{0} FROM {0} WHERE no_{1} = {2}", Table, TableRef, OldNo));

            // mise à jour des numéro.
            list = _UpdateErreur(string.Format("UPDATE {0} SET no_{1} = {2} WHERE no_{0} = {3}", Table, TableRef, NewNo, "{0}"), list);

            // Rows whose repointing threw are deleted outright, so their data is not kept.
            foreach (string k in list)
                SQLExecute(string.Format("DELETE FROM {0} WHERE no_{0} = {1}", Table, k));
        }

        /// <summary>
        /// Force la fusion en supprimant les doublons.
        /// </summary>
        /// <param name="Table"></param>
        /// <param name="TableRef"></param>
        /// <param name="OldNo"></param>
        /// <param name="NewNo"></param>
        private void _Forcefusion(ProgressTraitment ConversionTraitment, string Table, string Field, string TableRef, string OldNo, string NewNo)
        {
            // Rows here are identified by the Field value together with the old reference, e.g.
            // UPDATE thememodele SET no_modele = NewNo WHERE no_theme = t AND no_modele = OldNo.
            List<string> list = _ReadList(ConversionTraitment, string.Format("SELECT {0} FROM {1} WHERE no_{2} = {3}", Field, Table, TableRef, OldNo));

            // mise à jour des numéro.
            list = _UpdateErreur(string.Format("UPDATE {0} SET no_{1} = {2} WHERE {3} = {4} AND no_{1} = {5}", Table, TableRef, NewNo, Field, "{0}", OldNo), list);

            // Failed rows are deleted using the same pair of Field value and OldNo.
            foreach (string k in list)
                SQLExecute(string.Format("DELETE FROM {0} WHERE {1} = {2} AND no_{3} = {4}", Table, Field, k, TableRef, OldNo));
        }

        /// <summary>
        /// Collects column 0 of every result row as a string; an empty result gives an empty list.
        /// </summary>
        private List<string> _ReadList(ProgressTraitment ConversionTraitment, string Query)
        {
            List<string> Liste = new List<string>();

            SQLDirectReader DirectReader = new SQLDirectReader(_SqlConnection, Query);
            DirectReader.DatasTraitment +=
                (Reader, SqlDataResult) =>
                {
                    // CancelCheck runs for each row so that a cancellation is noticed during long
                    // reads; the cast expects the event sender to be a ProgressTraitment.
                    while (SqlDataResult.DataReader.Read())
                    {
                        ((ProgressTraitment)Reader).CancelCheck();
                        Liste.Add(SqlDataResult.DataReader.GetString(0));
                    }
                };
            // The handler runs during Execute, so Liste is filled by the time it is returned.
            DirectReader.Execute(ConversionTraitment);
            return Liste;
        }

        /// <summary>
        /// Inserts the (old, new, table) triple into mappage only when _ReadQuery finds no such
        /// row, so recording the same merge twice leaves a single row.
        /// </summary>
        private void _InsertMappage(ProgressTraitment ConversionTraitment, string Table, string NewNo, string OldNo)
        {
            if (_ReadQuery(ConversionTraitment, string.Format("SELECT vno_interne FROM mappage WHERE vno_interne = {0} AND rno_interne = {1} AND nomtable = '{2}'", OldNo, NewNo, Table)) == "")
                SQLExecute(string.Format("INSERT INTO mappage (vno_interne, rno_interne, nomtable)  VALUES('{0}', '{1}', '{2}')", OldNo, NewNo, Table));
        }

        /// <summary>
        /// Runs Query once per id with {0} replaced by that id. The ids whose SQLExecute throws are
        /// returned, while the others stay updated; an empty List gives an empty result.
        /// </summary>
        private List<string> _UpdateErreur(string Query, List<string> List)
        {
            List<string> listErreur = new List<string>();

            foreach (string s in List)
            {
                try
                {
                    SQLExecute(string.Format(Query, s));
                }
                catch
                {
                    listErreur.Add(s);
                }
            }
            return listErreur;
        }

        /// <summary>
        /// Returns column 0 of the first row only, or "" when the query returns no row; callers
        /// test for "" to mean not found.
        /// </summary>
        private string _ReadQuery(ProgressTraitment ConversionTraitment, string Query)
        {
            string result = "";

            SQLDirectReader DirectReader = new SQLDirectReader(_SqlConnection, Query);
            DirectReader.DatasTraitment +=
                (Reader, SqlDataResult) =>
                {
                    while (SqlDataResult.DataReader.Read())
                    {
                        ((ProgressTraitment)Reader).CancelCheck();
                        result = SqlDataResult.DataReader.GetString(0);
                        break;
                    }
                };
            DirectReader.Execute(ConversionTraitment);
            return result;
        }
    }
}
