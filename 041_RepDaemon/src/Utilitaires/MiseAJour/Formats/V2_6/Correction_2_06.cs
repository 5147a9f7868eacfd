/*
 * Normalises the libelle column of niveau1–4 and categorie1–4 to lower case and, where a lowercase
 * twin already exists, merges the uppercase row into that twin. Each pass lists the rows whose
 * label is not lowercase and tries to rename them one by one through _UpdateErreur. The ids whose
 * UPDATE threw go to a fusion method, which moves dependent rows (modele, critmod, article and
 * their detail tables) onto the surviving id; rows that cannot be moved are merged one level
 * further down. Every removed id is recorded in mappage as old → new before its row is deleted.
 */
using System.Collections.Generic;
using System.Text;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_6
{
    class Correction_2_06 : ConversionTable
    {
        protected override string Table
        {
            get { return "correction"; }
        }

        protected override decimal Version
        {
            get { return 2.0602m;}
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Eight steps, one per table: levels 1–4 first, then categories 1–4. Because levels
            // run first, critmod rows already point at the surviving lowercase levels when the
            // category merges compare them on no_niveau1–4.
            Progress.Todo = 8;
            _Niveau(ConversionTraitment, 1);
            Progress.Done++;

            _Niveau(ConversionTraitment, 2);
            Progress.Done++;

            _Niveau(ConversionTraitment, 3);
            Progress.Done++;

            _Niveau(ConversionTraitment, 4);
            Progress.Done++;

            _Categorie(ConversionTraitment, 1);
            Progress.Done++;

            _Categorie(ConversionTraitment, 2);
            Progress.Done++;

            _Categorie(ConversionTraitment, 3);
            Progress.Done++;

            _Categorie(ConversionTraitment, 4);
            Progress.Done++;
        }

        #region Catégories
        /// <summary>
        /// The table name is built from the level, e.g. Niveau 3 gives categorie3 with key column
        /// no_categorie3. The UPDATE text keeps a literal {0}, passed as the second format
        /// argument, so _UpdateErreur can fill in each id. Only the ids whose lowercase rename
        /// threw reach _CategorieFusion.
        /// </summary>
        void _Categorie(ProgressTraitment ConversionTraitment, int Niveau)
        {
            string Table = "categorie" + Niveau.ToString();
            List<string> List1 = _ReadList(ConversionTraitment, string.Format("SELECT no_{0} FROM {0} WHERE libelle <> lower(libelle)", Table));
            List1 = _UpdateErreur(string.Format("UPDATE {0} SET libelle = lower(libelle) WHERE no_{0} = {1}", Table, "{0}"), List1);
            List1 = _CategorieFusion(ConversionTraitment, Table, List1);
        }
        #endregion

        #region Niveaux
        /// <summary>
        /// Same three steps as _Categorie, applied to the level tables. For example, Niveau 2
        /// yields 'UPDATE niveau2 SET libelle = lower(libelle) WHERE no_niveau2 = {0}' before
        /// _UpdateErreur substitutes each id. The ids that failed go to _NiveauFusion, which merges
        /// critmod rows.
        /// </summary>
        void _Niveau(ProgressTraitment ConversionTraitment, int Niveau)
        {
            string Table = "niveau" + Niveau.ToString();
            List<string> List1 = _ReadList(ConversionTraitment, string.Format("SELECT no_{0} FROM {0} WHERE libelle <> lower(libelle)", Table));
            List1 = _UpdateErreur(string.Format("UPDATE {0} SET libelle = lower(libelle) WHERE no_{0} = {1}", Table, "{0}"), List1);
            List1 = _NiveauFusion(ConversionTraitment, Table, List1);
        }
        #endregion

        /// <summary>
        /// For each category id whose rename failed, finds the row whose libelle equals its
        /// lowercased label and repoints every modele to it. The modeles that could not be
        /// repointed are merged instead. The category is mapped and deleted only after all its
        /// modeles are handled. Always returns null.
        /// </summary>
        List<string> _CategorieFusion(ProgressTraitment ConversionTraitment, string Table, List<string> List)
        {
            if (List.Count > 0)
            {
                //Pour chaque Categorie, on recherche toutes les categories en doublon grace au libellé
                foreach (string No_categorie in List)
                {
                    //liste des modeles de la categorie
                    List<string> ListModele = _ReadList(ConversionTraitment, string.Format("SELECT no_modele FROM modele WHERE no_{0} = {1}", Table, No_categorie));

                    //recherche de la categorie a laquelle la categorie en cours doit etre fusionnée
                    string No_categorieFusion = _ReadQuery(ConversionTraitment, string.Format("SELECT no_{0} FROM {0} WHERE libelle = lower((SELECT libelle FROM {0} WHERE no_{0} = {1}))", Table, No_categorie));

                    //fusion du modele => toutes les entrées de la liste sont des modèles qui ont la meme categorie en cours
                    List<string> ListErrorModele = _UpdateErreur(string.Format("UPDATE modele SET no_{0} = {1} WHERE no_modele = {2}", Table, No_categorieFusion, "{0}"), ListModele);

                    // ListErrorModele holds the modeles whose repointing threw; each one is merged
                    // into an existing modele of the target category instead of being moved.
                    foreach (string No_modele in ListErrorModele)
                    {
                        //Recherche si un modele identique existe déjà
                        StringBuilder str = new StringBuilder();
                        // A modele counts as identical when it has the same code_modele in the
                        // target category, the same value in the other three category columns, and
                        // the same no_marque and no_sous_famille.
                        str.AppendFormat("SELECT no_modele FROM modele WHERE no_{0} = {1} AND code_modele = (SELECT code_modele FROM modele WHERE no_modele = {2})", Table, No_categorieFusion, No_modele);

                        // Each test skips the column of the current Table, since that column is
                        // the one being merged; e.g. for categorie2 only categorie1, 3 and 4 are
                        // compared.
                        if (Table != "categorie1")
                            str.AppendFormat(" AND no_categorie1 = (SELECT no_categorie1 FROM modele WHERE no_modele = {0})", No_modele);

                        if (Table != "categorie2")
                            str.AppendFormat(" AND no_categorie2 = (SELECT no_categorie2 FROM modele WHERE no_modele = {0})", No_modele);

                        if (Table != "categorie3")
                            str.AppendFormat(" AND no_categorie3 = (SELECT no_categorie3 FROM modele WHERE no_modele = {0})", No_modele);

                        if (Table != "categorie4")
                            str.AppendFormat(" AND no_categorie4 = (SELECT no_categorie4 FROM modele WHERE no_modele = {0})", No_modele);

                        str.AppendFormat(" AND no_marque = (SELECT no_marque FROM modele WHERE no_modele = {0})", No_modele);
                        str.AppendFormat(" AND no_sous_famille = (SELECT no_sous_famille FROM modele WHERE no_modele = {0})", No_modele);

                        // _ReadQuery returns the first matching id, or an empty string when
                        // nothing matches.
                        string No_modeleFusion = _ReadQuery(ConversionTraitment, str.ToString());

                        // Critmods of the duplicate modele are moved to the surviving modele
                        // first; those whose UPDATE throws are kept for merging by _FusionCritmod.
                        List<string> ListCritmod = _ReadList(ConversionTraitment, string.Format("SELECT no_critmod FROM critmod WHERE no_modele = {0}", No_modele));
                        List<string> ListErrorCritmod = _UpdateErreur(string.Format("UPDATE critmod SET no_modele = {0} WHERE no_critmod = {1}", No_modeleFusion, "{0}"), ListCritmod);

                        str = new StringBuilder();
                        // The surviving modele is written into the query now, while each {0} is
                        // passed as an argument so it stays a placeholder. _FusionCritmod fills
                        // the placeholders with each failing critmod id, so a match needs the same
                        // modele and the same four levels.
                        str.AppendFormat("SELECT no_critmod FROM critmod WHERE no_modele = {0}", No_modeleFusion);
                        str.AppendFormat(" AND no_niveau1 = (SELECT no_niveau1 FROM critmod WHERE no_critmod = {0})", "{0}");
                        str.AppendFormat(" AND no_niveau2 = (SELECT no_niveau2 FROM critmod WHERE no_critmod = {0})", "{0}");
                        str.AppendFormat(" AND no_niveau3 = (SELECT no_niveau3 FROM critmod WHERE no_critmod = {0})", "{0}");
                        str.AppendFormat(" AND no_niveau4 = (SELECT no_niveau4 FROM critmod WHERE no_critmod = {0})", "{0}");
                        _FusionCritmod(ConversionTraitment, ListErrorCritmod, str.ToString());

                       // Dependent rows of the duplicate modele are moved to the survivor. Only
                       // thememodele uses the overload with a field, its rows being identified by
                       // no_theme together with no_modele.
                       _Forcefusion(ConversionTraitment, "thememodele", "no_theme", "modele", No_modele, No_modeleFusion);
                       _Forcefusion(ConversionTraitment, "si_modele", "modele", No_modele, No_modeleFusion);
                       _Forcefusion(ConversionTraitment, "si_userrating", "modele", No_modele, No_modeleFusion);
                       _Forcefusion(ConversionTraitment, "historique", "modele", No_modele, No_modeleFusion);

                        // Mapping and delete come last, after every table above has been repointed
                        // away from No_modele.
                        _InsertMappage(ConversionTraitment, "modele", No_modeleFusion, No_modele);
                        SQLExecute(string.Format("DELETE FROM modele WHERE no_modele = {0}", No_modele));
                    }

                    // The category row is removed only after each of its modeles has been moved or
                    // merged and deleted.
                    _InsertMappage(ConversionTraitment, Table, No_categorieFusion, No_categorie);

                    SQLExecute(string.Format("DELETE FROM {0} WHERE no_{0} = {1}", Table, No_categorie));
                }
            }
            return null;
        }

        /// <summary>
        /// Level counterpart of _CategorieFusion. The critmods of each failed level are repointed
        /// to the lowercase level; those whose UPDATE threw are merged into a critmod that matches
        /// on no_modele and on the other three levels. Always returns null.
        /// </summary>
        List<string> _NiveauFusion(ProgressTraitment ConversionTraitment, string Table, List<string> List)
        {
            if (List.Count > 0)
            {
                foreach (string No_niveau in List)
                {
                    //liste des critmod du niveau
                    List<string> ListCritmod = _ReadList(ConversionTraitment, string.Format("SELECT no_critmod FROM critmod WHERE no_{0} = {1}", Table, No_niveau));

                    //recherche du niveau auquel le niveau en cours doit etre fusionné
                    string No_niveauFusion = _ReadQuery(ConversionTraitment, string.Format("SELECT no_{0} FROM {0} WHERE libelle = lower((SELECT libelle FROM {0} WHERE no_{0} = {1}))", Table, No_niveau));

                    List<string> ListCritmodError = _UpdateErreur(string.Format("UPDATE critmod SET no_{0} = {1} WHERE no_critmod = {2}", Table, No_niveauFusion, "{0}"), ListCritmod);

                    StringBuilder str = new StringBuilder();
                    // Example for Table niveau2: the query requires no_niveau2 to be the surviving
                    // level and compares no_modele, no_niveau1, no_niveau3 and no_niveau4 with the
                    // failing critmod's values. The {0} markers become that critmod id in
                    // _FusionCritmod.
                    str.AppendFormat("SELECT no_critmod FROM critmod WHERE no_{0} = {1} AND no_modele = (SELECT no_modele FROM critmod WHERE no_critmod = {2})", Table, No_niveauFusion, "{0}");

                    if (Table != "niveau1")
                        str.AppendFormat(" AND no_niveau1 = (SELECT no_niveau1 FROM critmod WHERE no_critmod = {0})", "{0}");

                    if (Table != "niveau2")
                        str.AppendFormat(" AND no_niveau2 = (SELECT no_niveau2 FROM critmod WHERE no_critmod = {0})", "{0}");

                    if (Table != "niveau3")
                        str.AppendFormat(" AND no_niveau3 = (SELECT no_niveau3 FROM critmod WHERE no_critmod = {0})", "{0}");

                    if (Table != "niveau4")
                        str.AppendFormat(" AND no_niveau4 = (SELECT no_niveau4 FROM critmod WHERE no_critmod = {0})", "{0}");

                    _FusionCritmod(ConversionTraitment, ListCritmodError, str.ToString());
                    _InsertMappage(ConversionTraitment, Table, No_niveauFusion, No_niveau);
                    SQLExecute(string.Format("DELETE FROM {0} WHERE no_{0} = {1}", Table, No_niveau));
                }
            }
            return null;
        }

        /// <summary>
        /// Merges each critmod in ListCritmod into the one found by QueryRecherche, a format string
        /// whose {0} is the critmod id. Articles are moved first, and colliding articles are summed
        /// into the target article and removed. Then line tables and dependants are repointed, the
        /// old id is mapped and the critmod is deleted.
        /// </summary>
        void _FusionCritmod(ProgressTraitment ConversionTraitment, List<string> ListCritmod, string QueryRecherche)
        {
            foreach (string No_critmod in ListCritmod)
            {
                //Critmod fusionnant
                string No_critmodFusion = _ReadQuery(ConversionTraitment, string.Format(QueryRecherche, No_critmod));

                //liste des articles
                List<string> ListArticle = _ReadList(ConversionTraitment, string.Format("SELECT no_article FROM article WHERE no_critmod = {0}", No_critmod));
                // The articles whose move throws are the ones merged one by one below.
                List<string> ListArticleError = _UpdateErreur(string.Format("UPDATE article SET no_critmod = {0} WHERE  no_article = {1}", No_critmodFusion, "{0}"), ListArticle);

                //Mise a jour des articles fusionnant
                StringBuilder QueryMajStock = new StringBuilder();
                // Adds the quantity and amount columns of each source article still on the old
                // critmod into the target article with the same no_magasin and no_libtaille. Only
                // articles that failed to move still carry no_critmod = No_critmod, so moved ones
                // are not added twice. This must run before those source articles are deleted
                // below.
                QueryMajStock.Append("UPDATE article AS a SET ");
                QueryMajStock.Append("cde = a.cde + COALESCE(a1.cde, 0), ");
                QueryMajStock.Append("std = a.std  + COALESCE(a1.std, 0), ");
                QueryMajStock.Append("qlv = a.qlv + COALESCE(a1.qlv, 0), ");
                QueryMajStock.Append("qrc  = a.qrc + COALESCE(a1.qrc, 0), ");
                QueryMajStock.Append("qrd = a.qrd + COALESCE(a1.qrd, 0), ");
                QueryMajStock.Append("qvt = a.qvt + COALESCE(a1.qvt, 0), ");
                QueryMajStock.Append("qvs = a.qvs + COALESCE(a1.qvs, 0), ");
                QueryMajStock.Append("qsm = a.qsm + COALESCE(a1.qsm, 0), ");
                QueryMajStock.Append("qrev = a.qrev + COALESCE(a1.qrev, 0), ");
                QueryMajStock.Append("qloc = a.qloc + COALESCE(a1.qloc, 0), ");
                QueryMajStock.Append("canet = a.canet + COALESCE(a1.canet, 0), ");
                QueryMajStock.Append("paht = a.paht + COALESCE(a1.paht, 0), ");
                QueryMajStock.Append("catheo = a.catheo + COALESCE(a1.catheo, 0), ");
                // pamp becomes the stock-weighted average computed through SDIV: pamp 10 on stock
                // 4 and pamp 16 on stock 2 give (40 + 32) / 6 = 12.
                QueryMajStock.Append("pamp = SDIV(a.pamp * a.stock + COALESCE(a1.pamp * a1.stock, 0), a.stock + COALESCE(a1.stock, 0)), ");
                // The merged article keeps the earlier first sale date and the later last sale
                // date. COALESCE falls back to the target's own date when the source has none.
                QueryMajStock.Append("premiere_date_vte = least(a.premiere_date_vte, COALESCE(a1.premiere_date_vte, a.premiere_date_vte)), ");
                QueryMajStock.Append("derniere_date_vte  = greatest(a.derniere_date_vte, COALESCE(a1.derniere_date_vte, a.derniere_date_vte)) ");
                QueryMajStock.Append("FROM article AS a1 ");
                QueryMajStock.AppendFormat("WHERE a1.no_critmod = {0} AND a1.no_magasin = a.no_magasin AND a1.no_libtaille = a.no_libtaille AND a.no_critmod = {1}", No_critmod, No_critmodFusion);
                SQLExecute(QueryMajStock.ToString());

                foreach (string No_article in ListArticleError)
                {
                    // The LEFT JOIN yields the target critmod's article for the same shop and
                    // size; when no such article exists the result is an empty string.
                    string NoArticleFusion = _ReadQuery(ConversionTraitment, string.Format("SELECT a1.no_article FROM article AS a LEFT JOIN article AS a1 ON(a1.no_libtaille= a.no_libtaille AND a1.no_magasin = a.no_magasin AND a1.no_critmod = {0}) WHERE a.no_article = {1}", No_critmodFusion, No_article));

                    // Every detail table pointing at the duplicate article is switched to the
                    // surviving one. dettra has two article columns and is updated for both.
                    SQLExecute(string.Format("UPDATE detmvt SET no_article = {0} WHERE no_article = {1}", NoArticleFusion, No_article));
                    SQLExecute(string.Format("UPDATE detcde SET no_article = {0} WHERE no_article = {1}", NoArticleFusion, No_article));
                    SQLExecute(string.Format("UPDATE detvte SET no_article = {0} WHERE no_article = {1}", NoArticleFusion, No_article));
                    SQLExecute(string.Format("UPDATE dettra SET no_articlec = {0} WHERE no_articlec = {1}", NoArticleFusion, No_article));
                    SQLExecute(string.Format("UPDATE dettra SET no_articled = {0} WHERE no_articled = {1}", NoArticleFusion, No_article));
                    SQLExecute(string.Format("UPDATE si_detcdecli SET no_article = {0} WHERE no_article = {1}", NoArticleFusion, No_article));
                    SQLExecute(string.Format("UPDATE dettar SET no_article = {0} WHERE no_article = {1}", NoArticleFusion, No_article));

                    _Forcefusion(ConversionTraitment, "invarticle", "article", No_article, NoArticleFusion);
                    _Forcefusion(ConversionTraitment, "critmodchauto", "article", No_article, NoArticleFusion);
                    _Forcefusion(ConversionTraitment, "critmodtypecarte", "article", No_article, NoArticleFusion);
                    _Forcefusion(ConversionTraitment, "pamonnaies", "article", No_article, NoArticleFusion);
                    _Forcefusion(ConversionTraitment, "alerte_article", "article", No_article, NoArticleFusion);
                    _Forcefusion(ConversionTraitment, "prix_solde", "article", No_article, NoArticleFusion);
                    _Forcefusion(ConversionTraitment, "lotprix", "article", No_article, NoArticleFusion);

                    // The article is mapped and deleted only after all tables above no longer
                    // reference it.
                    _InsertMappage(ConversionTraitment, "article", NoArticleFusion, No_article);
                    SQLExecute(string.Format("DELETE FROM article WHERE no_article = {0}", No_article));
                }

                // Once its articles are handled, line-level tables are repointed from the old
                // critmod to the survivor.
                SQLExecute(string.Format("UPDATE ligmvt SET no_critmod = {0} WHERE no_critmod = {1}", No_critmodFusion, No_critmod));
                SQLExecute(string.Format("UPDATE ligcde SET no_critmod = {0} WHERE no_critmod = {1}", No_critmodFusion, No_critmod));
                SQLExecute(string.Format("UPDATE ligtra SET no_critmod = {0} WHERE no_critmod = {1}", No_critmodFusion, No_critmod));
                SQLExecute(string.Format("UPDATE detvte SET no_critmod = {0} WHERE no_critmod = {1}", No_critmodFusion, No_critmod));
                SQLExecute(string.Format("UPDATE critcode SET no_critmod = {0} WHERE no_critmod = {1}", No_critmodFusion, No_critmod));
                SQLExecute(string.Format("UPDATE si_ligcdecli SET no_critmod = {0} WHERE no_critmod = {1}", No_critmodFusion, No_critmod));

                // The survivor takes the old critmod's no_sequencephoto only when its own value
                // reads back as an empty string.
                if(_ReadQuery(ConversionTraitment, string.Format("SELECT no_sequencephoto FROM critmod WHERE no_critmod = {0}", No_critmodFusion)) == string.Empty)
                    SQLExecute(string.Format("UPDATE critmod AS c1 SET no_sequencephoto = (SELECT no_sequencephoto FROM critmod AS c2 WHERE c2.no_critmod = {0}) WHERE c1.no_critmod = {1}", No_critmod, No_critmodFusion));

                _Forcefusion(ConversionTraitment, "location", "critmod", No_critmod, No_critmodFusion);
                _Forcefusion(ConversionTraitment, "invcritmod", "critmod", No_critmod, No_critmodFusion); 
                _Forcefusion(ConversionTraitment, "si_critmod", "critmod", No_critmod, No_critmodFusion);
                _Forcefusion(ConversionTraitment, "lot", "critmod", No_critmod, No_critmodFusion);
                _Forcefusion(ConversionTraitment, "lotcomposant", "critmod", No_critmod, No_critmodFusion);
                _Forcefusion(ConversionTraitment, "cp_param", "critmod", No_critmod, No_critmodFusion);
                _Forcefusion(ConversionTraitment, "prioreappro", "critmod", No_critmod, No_critmodFusion);

                _InsertMappage(ConversionTraitment, "critmod", No_critmodFusion, No_critmod);
                SQLExecute(string.Format("DELETE FROM critmod WHERE no_critmod = {0}", No_critmod));
            }
        }

        /// <summary>
        /// Repoints the rows of Table whose no_{TableRef} is OldNo to NewNo, identifying each row
        /// by its own key no_{Table}. Rows whose UPDATE throws are deleted instead. Example:
        /// ("location", "critmod") selects no_location FROM location WHERE no_critmod = OldNo.
        /// </summary>
        void _Forcefusion(ProgressTraitment ConversionTraitment, string Table, string TableRef, string OldNo, string NewNo)
        {
            List<string> List = _ReadList(ConversionTraitment, string.Format("SELECT no_{0} FROM {0} WHERE no_{1} = {2}", Table, TableRef, OldNo));
            List = _UpdateErreur(string.Format("UPDATE {0} SET no_{1} = {2} WHERE no_{0} = {3}", Table, TableRef, NewNo, "{0}"), List);

            foreach (string NoTable in List)
                SQLExecute(string.Format("DELETE FROM {0} WHERE no_{0} = {1}", Table, NoTable));
        }

        /// <summary>
        /// Overload for tables identified by Field plus the reference. Both the UPDATE and the
        /// DELETE are restricted to no_{TableRef} = OldNo, so rows already on NewNo are never
        /// touched.
        /// </summary>
        void _Forcefusion(ProgressTraitment ConversionTraitment, string Table, string Field, string TableRef, string OldNo, string NewNo)
        {
            List<string> List = _ReadList(ConversionTraitment, string.Format("SELECT {0} FROM {1} WHERE no_{2} = {3}", Field, Table, TableRef, OldNo));
            List = _UpdateErreur(string.Format("UPDATE {0} SET no_{1} = {2} WHERE {3} = {4} AND no_{1} = {5}", Table, TableRef, NewNo, Field, "{0}", OldNo), List);

            foreach (string No in List)
                SQLExecute(string.Format("DELETE FROM {0} WHERE {1} = {2} AND no_{3} = {4}", Table, Field, No, TableRef, OldNo));
        }

        /// <summary>
        /// Runs Query on _SqlConnection and returns column 0 of every row as a string, in reader
        /// order; the list is empty when no row comes back.
        /// </summary>
        List<string> _ReadList(ProgressTraitment ConversionTraitment, string Query)
        {
            List<string> List = new List<string>();

            RepGestionSQL.SQLDirectReader SQLDirectReader = new RepGestionSQL.SQLDirectReader(_SqlConnection, Query);
            SQLDirectReader.DatasTraitment += new RepGestionSQL.SQLDirectReader.DataTraitmentEventHandler(delegate(RepGestionSQL.SQLDirectReader Reader, RepGestionSQL.SQLReaderResult SqlDataResult)
            {
                while (SqlDataResult.DataReader.Read())
                {
                    Reader.CancelCheck();
                    List.Add(SqlDataResult.DataReader.GetString(0));
                }
            });
            SQLDirectReader.Execute(ConversionTraitment);
            return List;
        }

        /// <summary>
        /// On insert dans le mappage
        /// </summary> 
        void _InsertMappage(ProgressTraitment ConversionTraitment, string Table, string NewNo, string OldNo)
        {
            // Inserts the pair old id (vno_interne) → new id (rno_interne) for the table only when
            // that exact triple is not already present, so repeating a merge adds no duplicate
            // mapping.
            if(_ReadQuery(ConversionTraitment, string.Format("SELECT vno_interne FROM mappage WHERE vno_interne = {0} AND rno_interne = {1} AND nomtable = '{2}'", OldNo, NewNo, Table)) == "")
                SQLExecute(string.Format("INSERT INTO mappage (vno_interne, rno_interne, nomtable) " + " VALUES('{0}', '{1}', '{2}')", OldNo, NewNo, Table));
        }

        /// <summary>
        /// Formats Query with each id and runs it, catching any exception. Returns the ids that
        /// failed, in input order, or an empty list for empty input. Callers treat these ids as the
        /// rows that must be merged or deleted.
        /// </summary>
        List<string> _UpdateErreur(string Query, List<string> List)
        {
            List<string> ListError = new List<string>();

            foreach (string No in List)
            {
                try
                {
                    SQLExecute(string.Format(Query, No));
                }
                catch
                {
                    ListError.Add(No);
                }
            }
            return ListError;
        }

        /// <summary>
        /// Returns column 0 of the first row only, since the loop breaks after one read, and an
        /// empty string when the query yields no row.
        /// </summary>
        string _ReadQuery(ProgressTraitment ConversionTraitment, string Query)
        {
            string retour = "";

            RepGestionSQL.SQLDirectReader SQLDirectReader = new RepGestionSQL.SQLDirectReader(_SqlConnection, Query);
            SQLDirectReader.DatasTraitment += new RepGestionSQL.SQLDirectReader.DataTraitmentEventHandler(delegate(RepGestionSQL.SQLDirectReader Reader, RepGestionSQL.SQLReaderResult SqlDataResult)
            {
                while (SqlDataResult.DataReader.Read())
                {
                    Reader.CancelCheck();
                    retour = SqlDataResult.DataReader.GetString(0);
                    break;
                }
            });
            SQLDirectReader.Execute(ConversionTraitment);
            return retour;
        }
    }
}
