/*
 * Lists rows flagged as quarantined in every base table that has a quarantaine column, and
 * restores the chosen ones. The constructor scans the schema once and keeps the matching tables.
 * GetQuarantaine then runs one query per table, built by GetQuery (or by GetLibelle for generic
 * tables), and wraps each row in a CorbeilleItem whose category comes from CategoryPath. It also
 * adds a second copy of recently changed rows under a recent-deletions category. Restaure turns
 * the selected items into restore instructions and sends them to the replicator inside a single
 * transaction. CategoryPath also acts as a filter, since tables mapped to an empty string are
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TemplateObjet.Interfaces;
using IOLicence;
using RepCommon;
using Constantes = RepCommon.Constantes;
using TemplateObjet.ParamsControl;
using RepGestionBase;
using RepGestionBase.Replication;
using NetworkLayer;
using NetworkLayer.Utilitaires;
using ICSharpCode.SharpZipLib.Zip;
using RepGestionSQL;
using RepMetier;
using System.Diagnostics.Contracts;

namespace RepDaemon.Utilitaires
{
    public class CorbeilleSearch
    {
        /// <summary>
        /// Read-only entry shown in the bin: it carries the table and key needed to restore a row,
        /// a display label, and the category path used to group it.
        /// </summary>
        public class CorbeilleItem : ICategorizableItem
        {
            private long _NoInterne;
            /// <summary>
            /// Taken from the row's t_lastmodif column; GetQuarantaine compares it with UtcNow to
            /// decide whether the row also goes into the recent list.
            /// </summary>
            public readonly DateTime DateSupp = DateTime.MinValue;

            private string _Libelle = "";
            private string _Image;


            public long NoInterne
            {
                get { return _NoInterne; }
            }
            /// <summary>
            /// Built from the raw _CategoryPath field, not the property, so IsLong never changes
            /// it; for example, category Bons and key 42 give Bons-42. Recent copies get a prefixed
            /// path, so their Id differs from the matching main item's Id.
            /// </summary>
            public string Id
            {

                get
                {
                    return string.Format("{0}-{1}", _CategoryPath, _NoInterne);
                }
            }

            /// <summary>
            /// Set by the constructor and by the CategoryPath setter, and read directly by
            /// GetQuarantaine when it prefixes recent items; _Table holds the table name that
            /// Restaure sends back.
            /// </summary>
            internal string _CategoryPath = "";
            internal string _Table = "";
            public string Image
            {
                get {
                    // Falls back to a fixed image name when no image was given, which is the case
                    // for every item built by GetQuarantaine.
                    if (!(_Image == "" || _Image == null))
                        return _Image;
                    return "EditionPublique48"; }
            }
            public bool IsEditable { get { return false; } }
            /// <summary>
            /// The setter ignores any value, so titles cannot be changed through this interface.
            /// </summary>
            public string Titre { get { return _Libelle; } set { } }

            /// <summary>
            /// When true, CategoryPath adds a sub-level for the first letter of the label, so large
            /// tables are split alphabetically.
            /// </summary>
            public bool IsLong = false;

            private CorbeilleItem() { }
           

            public CorbeilleItem(long NoInterne, string Libelle, string Table, string CategoryPath,DateTime DateSupp, string image = null)
            {
                // A null label becomes empty so that CategoryPath can safely test its length.
                _Libelle = (Libelle == null ? "" : Libelle);
                _NoInterne = NoInterne;
           
                _Image = image;
                _CategoryPath = CategoryPath;
                _Table = Table;
                this.DateSupp = DateSupp;
            }

            public string CategoryPath {
                get
                {
                    if (IsLong)
                    {
                        // Example: category Bons and label Avoir give Bons|A; an empty label gives
                        // Bons| followed by a space.
                        return _CategoryPath + "|" + (_Libelle.Length > 0 ? _Libelle[0].ToString() : " ");
                    }
                    return _CategoryPath;
                }
                set
                {
                    // Writing here replaces the stored base path; IsLong still appends the letter
                    // when the property is read.
                    _CategoryPath = value;
                }
            }

		
            public bool IsEnabled(Rights Rights)
            {
                // Every item is enabled, whatever rights are passed in.
                return true;
            }
        }
        /// <summary>
        /// Tables found by the constructor; the list stays fixed for the life of the instance.
        /// </summary>
        List<InfoTable> _Names;
        public CorbeilleSearch(ContexteMetier ContexteMetier)
        {
            // Keeps only base tables that have a column named quarantaine in any letter case; the
            // break stops at the first match, so each table is listed once.
            List<InfoTable> found = new List<InfoTable>();
            foreach (InfoTable infoTable in ContexteMetier.Pool.BaseSchema) {
                if (infoTable.TypeTable == TypeTable.Base)
                {
                    foreach (DescriptionChamp descriptionChamp in infoTable.Champs)
                    {
                        if (descriptionChamp.Nom.ToLower() == "quarantaine")
                        {
                            found.Add(infoTable);
                            break;
                        }
                    }
                }
            }
            _Names = found;
        }


        /// <summary>
        /// Returns one item per quarantined row of each listed table. It also adds a second copy of
        /// each row whose t_lastmodif is at most seven days before now, grouped under a translated
        /// recent-deletions category.
        /// </summary>
        public List<CorbeilleItem> GetQuarantaine(ContexteMetier ContexteMetier)
        {
            List<CorbeilleItem> result = new List<CorbeilleItem>();
            List<CorbeilleItem> listnew = new List<CorbeilleItem>();
            TimeSpan tempnew = new TimeSpan(7,0,0,0);
            foreach (InfoTable name in _Names)
            {
                // A table whose category path is empty, or whose lookup throws, is skipped without
                // being queried; unknown tables map to a non-empty fallback and are still queried.
                bool cpthDefined = false;
                try
                {
                    cpthDefined = CategoryPath(name, ContexteMetier.UserParams) != "";
                }
                catch {
                }

                List<CorbeilleItem> tempresult = new List<CorbeilleItem>();
                if (cpthDefined)
                {
                    // Each query must return key, label and timestamp in this order, because the
                    // reader takes them by position as Int64, String and DateTime.
                    ContexteMetier.SQLReader(GetQuery(name), delegate(SQLReaderResult data)
                    {
                        var temp = new CorbeilleItem(data.DataReader.GetInt64(0), data.DataReader.GetString(1), name.Table, CategoryPath(name, ContexteMetier.UserParams), data.DataReader.GetDateTime(2));
                        tempresult.Add(temp);
                        // Example: a row changed three days ago is inside the seven-day span and
                        // goes into both lists; a row changed ten days ago goes only into the main
                        // list.
                        if (DateTime.UtcNow - temp.DateSupp <= tempnew)
                        {
                            // A separate object is built so that changing the recent copy's path
                            // and IsLong below leaves the main item untouched.
                            var tempcopy = new CorbeilleItem(data.DataReader.GetInt64(0), data.DataReader.GetString(1), name.Table, CategoryPath(name, ContexteMetier.UserParams), data.DataReader.GetDateTime(2));
                            listnew.Add(tempcopy);
                        }
                    });
                }

                // Tables with more than 50 rows are split by the first letter of the label; tables
                // with 50 rows or fewer stay in one flat category.
                if (tempresult.Count > 50)
                {
                    foreach (var item in tempresult)
                    {
                        item.IsLong = true;
                        result.Add(item);
                    }
                }
                else
                {
                    result.AddRange(tempresult);
                }
            }
            // Recent copies use their own threshold of at least 50 across all tables together.
            // Their stored path is rewritten as the recent category followed by the table
            // category, for example recent|Bons.
            foreach (var item2 in listnew)
            {
                item2.IsLong = listnew.Count >= 50;
                item2.CategoryPath = LoadResources.LoadPack.Translate("(Suppressions récentes)") + "|" + item2._CategoryPath;
            }
            result.AddRange(listnew);
            
            return result;
        }

        public static bool ControlDeLACorbeille(ContexteMetier ContexteMetier)
        {
            // Computes the category of every listed table once, so a lookup that throws surfaces
            // here; when the method returns, the result is always true.
            CorbeilleSearch cs = new CorbeilleSearch(ContexteMetier);
            foreach (InfoTable name in cs._Names)
            {
                cs.CategoryPath(name, ContexteMetier.UserParams);
            }
            return true;
        }

        private string GetQuery(InfoTable Name)
        {
            // Builds the query for one table. Each branch returns the key as no_<table>, a label
            // expression and the modification time, and filters on quarantaine <> 0.
            switch (Name.Table)
            {
                case "classification":
                    return string.Format("SELECT no_{0}, {1}, t_lastmodif FROM {0} WHERE quarantaine <> 0",
                        Name.Table,
                        "t_coderef || '-' || libelle");
                case "carte":
                    // The joins can yield several codes per card, so rows are grouped per card and
                    // the label uses the smallest code.
                    return string.Format("SELECT no_{0}, {1}, c.t_lastmodif FROM {0} AS c LEFT JOIN codecarte AS cc USING(no_carte )LEFT JOIN code AS co USING(no_code) LEFT JOIN membre As m USING(no_membre) WHERE c.quarantaine <> 0 GROUP BY c.no_{0}, m.nom, m.prenom",
                         Name.Table,
                        "COALESCE(m.nom, '') || ' ' ||COALESCE(m.prenom, '') || ' ' || min(co.code)");
                case "cp_carte":
                    return string.Format("SELECT no_{0}, {1}, c.t_lastmodif FROM {0} AS c LEFT JOIN code AS co USING(no_code) LEFT JOIN membre As m USING(no_membre) WHERE c.quarantaine <> 0 GROUP BY c.no_{0}, m.nom, m.prenom",
                        Name.Table,
                        "COALESCE(m.nom, '') || ' ' ||COALESCE(m.prenom, '') || ' ' || min(co.code)");
                case "bon":
                    return string.Format("SELECT no_{0}, {1}, b.t_lastmodif FROM {0} AS b LEFT JOIN code AS c USING(no_code) WHERE b.quarantaine <> 0",
                          Name.Table,
                          "b.libelle || ' ' || COALESCE(c.code, '')");
                case "adresses":
                    return string.Format("SELECT no_{0}, {1}, a.t_lastmodif FROM {0} AS a LEFT JOIN membre AS m USING(no_membre) WHERE a.quarantaine <> 0",
                        Name.Table,
                        "COALESCE(m.nom, '') || ' ' || COALESCE(m.prenom, '') || ' ' || COALESCE(UPPER(a.libelle), '') || ' ' || COALESCE(a.raisonsociale, '')");
                case "modele":
                    return string.Format("SELECT no_{0}, {1}, t_lastmodif FROM {0} WHERE quarantaine <> 0",
                        Name.Table,
                        "UPPER(code_modele)");
                case "critmod":
                    return string.Format("SELECT no_{0}, {1}, c.t_lastmodif FROM {0} AS c LEFT JOIN modele AS m USING(no_modele) LEFT JOIN niveau1 USING(no_niveau1) LEFT JOIN niveau2 USING(no_niveau2)  LEFT JOIN niveau3 USING(no_niveau3) LEFT JOIN niveau4 USING(no_niveau4) WHERE c.quarantaine <> 0",
                        Name.Table,
                        "COALESCE(UPPER(m.code_modele), '') || ' ' || COALESCE(niveau1.libelle, '') || ' ' || COALESCE(niveau2.libelle, '')|| ' ' || COALESCE(niveau3.libelle, '')|| ' ' || COALESCE(niveau4.libelle, '')");
                default:
                    // Tables without a dedicated query get a label built from their own columns by
                    // GetLibelle.
                    return string.Format("SELECT no_{0}, {1}, t_lastmodif FROM {0} WHERE quarantaine <> 0",
                        Name.Table,
                        GetLibelle(Name));
            }
        }

        /// <summary>
        /// Builds a SQL label expression from the table's columns in schema order, joining each
        /// recognised column with a space; for example, columns libelle then nom give libelle || '
        /// ' || nom. A column can match more than one test and is then added again. If no column is
        /// recognised, the key no_&lt;table&gt; is used as the label.
        /// </summary>
        private string GetLibelle(InfoTable Name)
        {
            string table = Name.Table;
            StringBuilder libelleBuilder = new StringBuilder();
            int keyCount = 0;
            foreach (DescriptionChamp descriptionChamp in Name.Champs)
            {
                if (descriptionChamp.Nom.ToLower() == "utilisateur")
                {
                    if (keyCount > 0)
                    {
                        libelleBuilder.Append(" || ' ' || ");
                    }
                    libelleBuilder.Append("utilisateur");
                    keyCount++;
                }
                if (descriptionChamp.Nom.ToLower() == "libelle")
                {
                    if (keyCount > 0)
                    {
                        libelleBuilder.Append(" || ' ' || ");
                    }
                    libelleBuilder.Append("libelle");
                    keyCount++;
                }
                if (descriptionChamp.Nom.ToLower() == "pays")
                {
                    if (keyCount > 0)
                    {
                        libelleBuilder.Append(" || ' ' || ");
                    }
                    libelleBuilder.Append("pays");
                    keyCount++;
                }
                if (descriptionChamp.Nom.ToLower() == "nom")
                {
                    if (keyCount > 0)
                    {
                        libelleBuilder.Append(" || ' ' || ");
                    }
                    libelleBuilder.Append("nom");
                    keyCount++;
                }
                if (descriptionChamp.Nom.ToLower() == "prenom")
                {
                    if (keyCount > 0)
                    {
                        libelleBuilder.Append(" || ' ' || ");
                    }
                    libelleBuilder.Append("prenom");
                    keyCount++;
                }
                // Any column whose name contains name matches, wherever the word appears in it.
                if (descriptionChamp.Nom.ToLower().IndexOf("name") >= 0)
                {
                    if (keyCount > 0)
                    {
                        libelleBuilder.Append(" || ' ' || ");
                    }
                    libelleBuilder.Append(descriptionChamp.Nom.ToLower());
                    keyCount++;
                }
                // Only columns whose names start with code are taken, except the three names
                // excluded here.
                if (descriptionChamp.Nom.ToLower().IndexOf("code") == 0 && descriptionChamp.Nom.ToLower() != "code_postal" && descriptionChamp.Nom.ToLower() != "code_famille" && descriptionChamp.Nom.ToLower() != "code_sous_famille")
                {
                    if (keyCount > 0)
                    {
                        libelleBuilder.Append(" || ' ' || ");
                    }
                    // Reference-typed code columns are split by arithmetic into the low 14 bits
                    // and the value shifted right by 14, joined by a dash; for example, 16385
                    // shows as 1-1.
                    if (new TClassChampStruct(descriptionChamp.Nom, Name.Table, false, false, descriptionChamp.Type, descriptionChamp.Taille, descriptionChamp.NotNull, "").Type == TClassChampStruct.TypeDeChamps.Reference)
                    {
                        libelleBuilder.AppendFormat("({0} & {1}) || '-' || ({0} >> {2})", descriptionChamp.Nom.ToLower(), 16383, 14);
                    }
                    else
                    {
                        libelleBuilder.Append(descriptionChamp.Nom.ToLower());
                    }
                    keyCount++;
                }
            }

            if (keyCount > 0)
            {
                return libelleBuilder.ToString();
            }
            return string.Format("no_{0}", new object[]
            {
                table
            });
        }

        public void Restaure(ContexteMetier ContexteMetier, List<ICategorizableItem> ListRestaure)
        {
            // A null list does nothing; every item must be a CorbeilleItem, or the cast throws
            // before the transaction starts.
            if (ListRestaure == null)
                return;
            Instructions instructions = new Instructions();

            foreach (ICategorizableItem cursor in ListRestaure)
            {
                // Each item becomes one restore instruction keyed by its table and key.
                InstructionQuarantaine instructionQuarantaine = new InstructionQuarantaine(((CorbeilleItem)cursor)._Table, ((CorbeilleItem)cursor).NoInterne.ToString(), TypeQuarantaine.Restaure);
                instructionQuarantaine.Erreur = false;
                instructions.Add(instructionQuarantaine);
            }
            // All batches go out inside one transaction. It is committed after the last batch, and
            // any exception rolls it back without being rethrown to the caller.
            ContexteMetier.Transaction(true);
            try
            {
                Instructions instructions2 = new Instructions();
                foreach (Instruction instruction in instructions)
                {
                    instructions2.Add(instruction);
                    // Instructions are sent at low priority in batches of 100; for example, 250
                    // items go out as 100, 100 and 50, with the last batch sent after the loop.
                    if (instructions2.Count >= 100)
                    {
                        ContexteMetier.SendToReplicateur(instructions2, Constantes.RepPriorities.Low, Constantes.JobTypes.Default, new string[0], false);
                        instructions2.Clear();
                    }
                }
                if (instructions2.Count > 0)
                {
                    ContexteMetier.SendToReplicateur(instructions2, Constantes.RepPriorities.Low, Constantes.JobTypes.Default, new string[0], false);
                    instructions2.Clear();
                }
                ContexteMetier.Commit();
            }
            catch
            {
                ContexteMetier.RollBack();
            }
        }

        /// <summary>
        /// Maps a table to its category label. An empty result means the table is never listed in
        /// the bin. Most other tables get a translated name, while level and category tables take
        /// the names set in the user parameters.
        /// </summary>
        private string CategoryPath(InfoTable Name, IParamsValues ParamsValues)
        {
            switch (Name.Table)
            {
                case "gamme_prix":
                case "facture":
                case "entvte":
                case "entcde":
                case "detvte":
                case "dispotaille":
                case "definitions":
                case "compterpassage":
                case "colistaille":
                case "cartepointflottant":
                case "article":
                case "topventeent":
                case "topvente":
                case "historique":
                case "invcode":
                case "libtaille":
                case "liengrilleniveau1":
                case "liengrilleniveau2":
                case "liengrilleniveau3":
                case "liengrilleniveau4":
                case "modcrit":
                case "modreg":
                case "entmvt":
                case "mr_element_right":
                case "mvtcode":
                case "mvtent":
                case "mvtmagasin":
                case "params_base":
                case "params_magasin":
                case "params_magasin_profil":
                case "params_profil":
                case "photo":
                case "piece_jointe":
                case "reccode":
                case "rechmodele":
                case "sequencephoto":
                case "prepaimpression":
                case "prixcode":
                case "promogroup":
                case "promounite":
                case "rep_replicateur":
                case "soldeprix":
                case "selecteur":
                case "selecteurchauto":
                case "si_colis":
                case "si_det_fports":
                case "si_entcdecli":
                case "si_gamme_prix":
                case "si_grille_fports":
                case "si_modreg":
                case "soldemagasin":
                case "ticket":
                case "tracode":
                case "ressource":
                case "app_externe":
                case "achats":
                case "compte":
                case "app_access":
                case "rayon":
                case "famille":
                case "sous_famille":
                case "lotplanmagasin":
                case "clidiffusionlien":
                case "freepry":
                case "ref_mapping":
                case "valorisation":
                case "valorisationlien":
                case "tableprepare":
                case "tablepreparecritmod":
                case "tmpmodele":
                    return "";
                case "paramchauto":
                    return LoadResources.LoadPack.Translate("Chèques cadeaux automatiques");
                case "si_transporteur":
                    return LoadResources.LoadPack.Translate("Transporteur");
                case "adresses":
                    return LoadResources.LoadPack.Translate("Adresses clients");
                case "alerte":
                    return LoadResources.LoadPack.Translate("Alerte de stock");
                case "banque":
                    return LoadResources.LoadPack.Translate("Banques");
                case "bon":
                    return LoadResources.LoadPack.Translate("Bons");
                case "carte":
                    return LoadResources.LoadPack.Translate("Cartes clients");
                case "clavierstactile":
                    return LoadResources.LoadPack.Translate("Claviers tactiles");
                case "code_postal":
                    return LoadResources.LoadPack.Translate("Code Postal");
                case "colisgrille":
                    return LoadResources.LoadPack.Translate("Grilles de colis");
                case "collection":
                    return LoadResources.LoadPack.Translate("Collections");
                case "comptebanque":
                    return LoadResources.LoadPack.Translate("Comptes bancaires");
                case "contactfournisseur":
                    return LoadResources.LoadPack.Translate("Contacts fournissseurs");
                case "contactmarque":
                    return LoadResources.LoadPack.Translate("Contacts marques");
                case "cp_carte":
                    return LoadResources.LoadPack.Translate("Cartes pré-payées");
                case "cp_param":
                    return LoadResources.LoadPack.Translate("Paramétres des cartes pré-payées");
                case "cpt_compte":
                    return LoadResources.LoadPack.Translate("Comptes de comptabilité");
                case "cpt_journal":
                    return LoadResources.LoadPack.Translate("Journaux de comptabilité");
                case "critmod":
                    return LoadResources.LoadPack.Translate("Modèles et critères");
                case "crontab":
                    return LoadResources.LoadPack.Translate("Tâche automatisée");
                case "entech":
                    return LoadResources.LoadPack.Translate("Echéancse fournisseurs");
                case "entinvbar":
                    return LoadResources.LoadPack.Translate("Inventaire par codes barres");
                case "mailing":
                    return LoadResources.LoadPack.Translate("Mailing");
                case "entmail":
                    return LoadResources.LoadPack.Translate("Mailing (ancien format)");
                case "entmvtbar":
                    return LoadResources.LoadPack.Translate("Correction de stock par codes barres");
                case "entplan":
                    return LoadResources.LoadPack.Translate("Plan d'achats");
                case "entprixbar":
                    return LoadResources.LoadPack.Translate("Changement de prix par codes barres");
                case "entrecbar":
                    return LoadResources.LoadPack.Translate("Réception par codes barres");
                case "entremisebanque":
                    return LoadResources.LoadPack.Translate("Remises en banques");
                case "enttrabar":
                    return LoadResources.LoadPack.Translate("Transfert par codes barres");
                case "etiquette":
                    return LoadResources.LoadPack.Translate("Etiquettes");
                case "familleclient":
                    return LoadResources.LoadPack.Translate("Familles clients ou club");
                case "fournisseur":
                    return LoadResources.LoadPack.Translate("Fournisseur");
                case "grille_qte":
                    return LoadResources.LoadPack.Translate("Grilles de quantités");
                case "grille_taille":
                    return LoadResources.LoadPack.Translate("Grilles de tailles");
                case "grille_tarifaire":
                    return LoadResources.LoadPack.Translate("Grilles tarifaire");
                case "grilleniveau1":
                    // The level name from the user parameters fills the placeholder, so the label
                    // follows local settings.
                    return LoadResources.LoadPack.StringFormat("Grilles de \"{0}\"", ParamsValues.LocalComportement.Niveau1);
                case "grilleniveau2":
                    return LoadResources.LoadPack.StringFormat("Grilles de \"{0}\"", ParamsValues.LocalComportement.Niveau2);
                case "grilleniveau3":
                    return LoadResources.LoadPack.StringFormat("Grilles de \"{0}\"", ParamsValues.LocalComportement.Niveau3);
                case "grilleniveau4":
                    return LoadResources.LoadPack.StringFormat("Grilles de \"{0}\"", ParamsValues.LocalComportement.Niveau4);
                case "groupe_magasins":
                    return LoadResources.LoadPack.Translate("Groupes de magasins");
                case "groupe_profils":
                    return LoadResources.LoadPack.Translate("Groupes d'utilisateurs");
                case "groupe_taxe":
                    return LoadResources.LoadPack.Translate("Type de TVA");
                case "groupetheme":
                    return LoadResources.LoadPack.Translate("Groupe de Mots clés");
                case "invent":
                    return LoadResources.LoadPack.Translate("Inventaire");
                case "ligech":
                    return LoadResources.LoadPack.Translate("Ligne d'échéance fournisseur");
                case "listediffusion":
                    return LoadResources.LoadPack.Translate("Liste de diffusion de message");
                case "lot":
                    return LoadResources.LoadPack.Translate("Paramétrage de lots");
                case "lotplan":
                    return LoadResources.LoadPack.Translate("Plan de lots");
                case "magasin":
                    return LoadResources.LoadPack.Translate("Magasins");
                case "marque":
                    return LoadResources.LoadPack.Translate("Marques");
                case "clidiffusion":
                    return LoadResources.LoadPack.Translate("Listes de diffusion");
                case "membre":
                    return LoadResources.LoadPack.Translate("Clients");
                case "modele":
                    return LoadResources.LoadPack.Translate("Modèles");
                case "monnaies":
                    return LoadResources.LoadPack.Translate("Monnaies");
                case "mr_element":
                    return LoadResources.LoadPack.Translate("Brique d'édition");
                case "mr_filtre":
                    return LoadResources.LoadPack.Translate("Filtre");
                case "objectif":
                    return LoadResources.LoadPack.Translate("Objectif de ventes");
                case "objectifs_vendeur":
                    return LoadResources.LoadPack.Translate("Objectif de vendeur");
                case "param_referencier":
                    return LoadResources.LoadPack.Translate("Référencier");
                case "parites":
                    return LoadResources.LoadPack.Translate("Parités");
                case "pays":
                    return LoadResources.LoadPack.Translate("Pays");
                case "planguelte":
                    return LoadResources.LoadPack.Translate("Plan de guelte");
                case "profil":
                    return LoadResources.LoadPack.Translate("Utilisateurs");
                case "classification":
                    return LoadResources.LoadPack.Translate("Classification RFS");
                case "ref_categorie1":
                    return LoadResources.LoadPack.StringFormat("Mappage de \"{0}\"", ParamsValues.LocalComportement.Categorie1);
                case "ref_categorie2":
                    return LoadResources.LoadPack.StringFormat("Mappage de \"{0}\"", ParamsValues.LocalComportement.Categorie2);
                case "ref_categorie3":
                    return LoadResources.LoadPack.StringFormat("Mappage de \"{0}\"", ParamsValues.LocalComportement.Categorie3);
                case "ref_categorie4":
                    return LoadResources.LoadPack.StringFormat("Mappage de \"{0}\"", ParamsValues.LocalComportement.Categorie4);
                case "ref_collection":
                    return LoadResources.LoadPack.Translate("Mappage de collection");
                case "ref_magasin":
                    return LoadResources.LoadPack.Translate("Mappage de magasin");
                case "ref_marque":
                    return LoadResources.LoadPack.Translate("Mappage de marque");
                case "ref_fournisseur":
                    return LoadResources.LoadPack.Translate("Mappage de fournisseur");
                case "ref_niveau1":
                    return LoadResources.LoadPack.StringFormat("Mappage de \"{0}\"", ParamsValues.LocalComportement.Niveau1);
                case "ref_niveau2":
                    return LoadResources.LoadPack.StringFormat("Mappage de \"{0}\"", ParamsValues.LocalComportement.Niveau2);
                case "ref_niveau3":
                    return LoadResources.LoadPack.StringFormat("Mappage de \"{0}\"", ParamsValues.LocalComportement.Niveau3);
                case "ref_niveau4":
                    return LoadResources.LoadPack.StringFormat("Mappage de \"{0}\"", ParamsValues.LocalComportement.Niveau4);
                case "ref_saison":
                    return LoadResources.LoadPack.Translate("Mappage de saison");
                case "ref_sous_famille":
                    return LoadResources.LoadPack.Translate("Mappage de sous-famille");
                case "ref_taille":
                    return LoadResources.LoadPack.Translate("Mappage de taille");
                case "regech":
                    return LoadResources.LoadPack.Translate("Règlement d'échance");
                case "reglement":
                    return LoadResources.LoadPack.Translate("Règlements");
                case "remisebanque":
                    return LoadResources.LoadPack.Translate("Remise en banque");
                case "saison":
                    return LoadResources.LoadPack.Translate("Saison");
                case "si_site":
                    return LoadResources.LoadPack.Translate("Site internet");
                case "societe":
                    return LoadResources.LoadPack.Translate("Société");
                case "soldeentete":
                    return LoadResources.LoadPack.Translate("Plan de solde ou de promotion");
                case "tauxtaxe":
                    return LoadResources.LoadPack.Translate("Taux de TVA");
                case "taxe":
                    return LoadResources.LoadPack.Translate("TVA");
                case "theme":
                    return LoadResources.LoadPack.Translate("Mots clés");
                case "ts_params":
                    return LoadResources.LoadPack.Translate("Ticket de service");
                case "typecarte":
                    return LoadResources.LoadPack.Translate("Type de carte de fidélité");
                case "vendeur":
                    return LoadResources.LoadPack.Translate("Vendeur");
                case "niveau1":
                    // These tables use the configured name itself, without translation.
                    return ParamsValues.LocalComportement.Niveau1;
                case "niveau2":
                    return ParamsValues.LocalComportement.Niveau2;
                case "niveau3":
                    return ParamsValues.LocalComportement.Niveau3;
                case "niveau4":
                    return ParamsValues.LocalComportement.Niveau4;
                case "categorie1":
                    return ParamsValues.LocalComportement.Categorie1;
                case "categorie2":
                    return ParamsValues.LocalComportement.Categorie2;
                case "categorie3":
                    return ParamsValues.LocalComportement.Categorie3;
                case "categorie4":
                    return ParamsValues.LocalComportement.Categorie4;
                case "ts_suivis":
                    return LoadResources.LoadPack.Translate("Service suivi");
                case "barreent":
                    return LoadResources.LoadPack.Translate("Saisie par code-barre");
                case "task":
                    return LoadResources.LoadPack.Translate("Tâches");
                case "budget":
                    return LoadResources.LoadPack.Translate("Budget");
                case "si_news":
                    return LoadResources.LoadPack.Translate("News");
                default:
                    // Tables not listed here get a fixed non-empty label, so they still appear in
                    // the bin under it.
                    return "Obsolète";
            }
        }

    }
}
