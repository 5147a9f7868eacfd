/*
 * Lets the user pick a criterion row of a model (a critmod id) through an embedded search box, and
 * step through a preloaded list of those ids with Previous/Next buttons or the PageUp/PageDown
 * keys. The constructor rewrites the search control's SQL pieces and column formats after the
 * designer setup. Lecture runs SQLRecherche as a progress treatment, stores the returned ids in
 * _ListeNo and resets _Index. OnSuivant and OnPrecedent then move _Index and push the id at that
 * position into avRecherche.Choix. Changing the supplier, choosing a filter or calling
 * SetFilterComponent rebuilds the conditions and calls Lecture again, and most events of the inner
 * controls are re-raised unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using MelnoBex;
using Browse;
using Filters;
using RepCommon;
using AvTextBox;
using Templates;
using PlugIns;
using RepGestionSQL;
using Parametre;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using norteRo;
using ExtractionWindow;
using AvForm;
using AvSaisie.Lieur;
using Listes;
using LectureCodeBarres;

namespace SelectionUniversel
{
     public class AvSelectCritere : VUserControl
    {
        #region Variables
        /// <summary>
        /// An empty string means no supplier restriction; the No_Fournisseur setter and
        /// SQLRecherche both test against "" to decide whether to add the supplier subquery.
        /// </summary>
        protected string _No_Fournisseur = "";

        /// <summary>
        /// Position in _ListeNo of the current choice. It is reset to 0 after each successful load,
        /// or set to -1 when AutoSelect is off so that the first OnSuivant lands on entry 0.
        /// </summary>
        private int _Index;
        /// <summary>
        /// Critmod ids in the order given by SQLRecherche's ORDER BY. It is null when no list is
        /// loaded, when the load returned no rows, or after the context menu cancelled the list.
        /// </summary>
        internal List<string> _ListeNo;
        /// <summary>
        /// When false, Lecture does nothing, so callers can change the supplier or the filter
        /// without starting a reload.
        /// </summary>
        public bool LectureAuto = true;

        /// <summary>
        /// Context menu attached to the whole control in the constructor; its single item discards
        /// the navigation list.
        /// </summary>
        VContextMenu VMenue = new VContextMenu();
        VMenuItem AnnulationCollection;

        public AvAbstractRecherche.OnClick_vBRecherche onClick_vBRecherche;
        #endregion

        #region Composants
        private System.ComponentModel.IContainer components;
        private VLabel vLabelCodeModele;
        private VButton vButtonFS;
        private VButton vPrecedent;
        private VButton vSuivant;
        private ControlCode controlCodeBarres;
        private VLabel vLabelCodeBarres;
        internal BrowseColumnHeader bModele;
        internal BrowseColumnHeader bCodeRef;
        private BrowseColumnHeader bRfs;
        private BrowseColumnHeader bMarque;
        private BrowseColumnHeader bLibelle;
        internal BrowseColumnHeader bLibelleCrit;
        internal BrowseColumnHeader bCol;
        internal BrowseColumnHeader bSaison;
        internal BrowseColumnHeader bDateLiv;
        private BrowseColumnHeader bCat1;
        private BrowseColumnHeader bCat2;
        private BrowseColumnHeader bCat3;
        private BrowseColumnHeader bCat4;
        internal BrowseColumnHeader n1;
        internal BrowseColumnHeader n2;
        internal BrowseColumnHeader n3;
        internal BrowseColumnHeader n4;
        private FrontEndFilterComponent frontEndFilterComponent1;
        protected AvRecherche avRecherche;
        protected VTooltip vTooltip1;
        protected FiltreBouton filtreBouton1;
        #endregion

        // ************************************ EventHandler 
        #region EventHandler
        //  <summary>
        //  Evénement produit par la selection à l'aide du bouton. Attention : ne peut être nul
        //  </summary>
        [Category("Polaris Event"), Browsable(true), Description("Evénement produit par la selection à l'aide du bouton. Attention : ne peut être nul")]
        public event ManagingParent.SelectEventHandler ApresSelectionParBouton;

        //  <summary>
        //  Evénement produit lors du changement de la sélection
        //  </summary>
        [Category("Polaris Event"), Browsable(true), Description("Evénement produit lors du changement de la sélection")]
        public event EventHandler DataChanged;

        //  <summary>
        //  Evénement produit lors du changement validé de la sélection
        //  </summary>
        [Category("Polaris Event"), Browsable(true), Description("Evénement produit lors du changement validé de la sélection")]
        public event EventHandler DataValidated;

        //  <summary>
        //  Se produit lorsque la valeur de saisie est chargée et validée par un tab
        //  </summary>
        [Category("Polaris Event"), Browsable(true), Description("Se produit lorsque la valeur de saisie est chargée et validée par un tab")]
        public event EventHandler AvValidated;

        //  <summary>
        //  Se produit lorsque la valeur de saisie est chargée et validée par un tab
        //  </summary>
        [Category("Polaris Event"), Browsable(true), Description("Se produit lorsque la valeur de saisie est chargée et validée par un tab")]
        public event EventHandler AvNonValidated;

        //  <summary>
        //  Se produit après la construction des listes de modèle
        //  </summary>
        [Category("Polaris Event"), Browsable(true), Description("Se produit après la construction des listes de modèle")]
        public event EventHandler EvNewListModele;

        //  <summary>
        //  Validated du control de recherche
        //  </summary>
        [Category("Polaris Event"), Browsable(true), Description("Validated du control de recherche")]
        public event EventHandler EvValidated;

        //  <summary>
        //  Se produit avant l'ouverture de la ficher stock; sender est la fenêtre de la fiche stocke
        //  </summary>
        [Category("Polaris Event"), Browsable(true), Description("Se produit avant l'ouverture de la ficher stock; sender est la fenêtre de la fiche stocke")]
        public event EventHandler EvAvantOpenFicheStock;

        //  <summary>
        //  Se déclenche lorsque l'utilisateur a positionné un filtre
        //  </summary>
        [Description("Se déclenche lorsque l'utilisateur a positionné un filtre")]
        public event EventHandler SelectedFilter;

        //  <summary>
        //  Se produit à la fin de la recherche
        //  </summary>
        [Category("Polaris Event"), Browsable(true), Description("Se produit à la fin de la recherche")]
        public event EventHandler<EventArgsSelect> EvRechercheTerminee;
        #endregion
        // ************************************ Variables 

        // *********************************
        // Public 
        // *********************************
        #region Public

        /// <summary>
        /// Fournisseur filtre sur le fournisseur
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string No_Fournisseur
        {
            get { return _No_Fournisseur; }
            set
            {
                // Stores the value, then rewrites both SQL fragments of the search control so that
                // its selection window applies the same supplier restriction as the navigation
                // list. The supplier number is quoted with doubled apostrophes, so A'B is sent as
                // 'A''B'.
                _No_Fournisseur = value;
                if (_No_Fournisseur != "")
                {
                    // The bare condition goes to SqlAddWhere, and the same subquery with a leading
                    // AND plus both quarantine exclusions goes to SQLAddCondition, because the
                    // search control takes the two fragments separately.
                    avRecherche.SqlAddWhere = $"m.no_marque IN(SELECT lfm.no_marque FROM lienfourmarque AS lfm  WHERE lfm.no_fournisseur = '{EchapperSql(_No_Fournisseur)}') ";
                    avRecherche.SQLAddCondition = $"AND m.no_marque IN(SELECT lfm.no_marque FROM lienfourmarque AS lfm  WHERE lfm.no_fournisseur = '{EchapperSql(_No_Fournisseur)}') and m.quarantaine = 0 and c.quarantaine = 0 ";
                }
                else
                {
                    // Removing the supplier keeps the quarantine exclusions in SQLAddCondition,
                    // the same value the constructor sets.
                    avRecherche.SqlAddWhere = "";
                    avRecherche.SQLAddCondition = $"and m.quarantaine = 0 and c.quarantaine = 0";
                }
                // Reloads so the Previous/Next list follows the new supplier; this does nothing
                // when LectureAuto is false.
                Lecture();
            }
        }

        /// <summary>
        /// Lecture des modèles possible...
        /// </summary>
        [Browsable(true), Category("AvSelectCritere"), DefaultValue(true), Description("Lecture automatique des modeles ou critère")]
        public bool AutoLoad
        {
            // Read only in AvSelect_Load, so changing it after the control has loaded has no
            // effect until Lecture is called.
            set { _AutoLoad = value; }
            get { return _AutoLoad; }
        }
        private bool _AutoLoad = true;

        /// <summary>
        /// Auto-select
        /// </summary>
        [Browsable(true), Category("AvSelectCritere"), DefaultValue(true), Description("Auto-sélectione le modèle après la lecture")]
        public bool AutoSelect
        {
            // Read in Lecture's completion handler: true selects the first id of a new list, false
            // leaves the current choice as it is and sets _Index to -1.
            set { _AutoSelect = value; }
            get { return _AutoSelect; }
        }
        private bool _AutoSelect = true;

        /// <summary>
        /// Critmod selectionné dans le composant
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Choix
        {
            // Setting this is how navigation, the stock sheet and Lecture change the selection;
            // the value is a critmod id because the constructor sets the reference field to
            // c.no_critmod.
            get { return avRecherche.Choix; }
            set { avRecherche.Choix = value; }
        }

        /// <summary>
        /// Texte de la recherche
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ModeleText
        {
            get { return avRecherche.Text; }
            set { avRecherche.Text = value; }
        }

        /// <summary>
        /// Texte du code barre
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string CodeBarreText
        {
            get { return controlCodeBarres.Text; }
            set { controlCodeBarres.Text = value; }
        }

        /// <summary>
        /// Control de référence
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public AvRecherche AvRecherche
        {
            // Exposes the inner search control so callers can reach its settings directly.
            get { return avRecherche; }
        }
        #endregion

        public AvSelectCritere()
        {
            // InitializeComponent runs first, so every avRecherche value assigned below overrides
            // the designer value (for example RefInterne goes from no_modele to c.no_critmod).
            InitializeComponent();

            /* même procédure que AvSelect, mais avec des pré-requis */
            frontEndFilterComponent1.FilterQuery("FROM critmod AS c LEFT JOIN modele AS m ON (m.no_modele = c.no_modele)");

            /* Formats automatiques des colonnes */
            AutoFormat.ForceFormat(bModele, FormatHeaderType.PtriHfe, new string[] { "m", "n1", "n2", "n3", "n4", "c" });
            AutoFormat.ForceFormat(bCodeRef, FormatHeaderType.CodeRef, new string[] { "m", "c" });
            AutoFormat.ForceFormat(n1, FormatHeaderType.Niv1, new string[] { "n1" });
            AutoFormat.ForceFormat(n2, FormatHeaderType.Niv2, new string[] { "n2" });
            AutoFormat.ForceFormat(n3, FormatHeaderType.Niv3, new string[] { "n3" });
            AutoFormat.ForceFormat(n4, FormatHeaderType.Niv4, new string[] { "n4" });
            // The four level columns are narrowed to 40 and hidden by default.
            n1.Width = 40;
            n2.Width = 40;
            n3.Width = 40;
            n4.Width = 40;
            n1.Cacher();
            n2.Cacher();
            n3.Cacher();
            n4.Cacher();
            AutoFormat.ForceFormat(bLibelle, FormatHeaderType.StandardU, new string[] { "m" });
            AutoFormat.ForceFormat(bRfs, FormatHeaderType.Rfs, new string[] { "rfs" });
            AutoFormat.ForceFormat(bCat1, FormatHeaderType.Cat1, new string[] { "c1" });
            AutoFormat.ForceFormat(bCat2, FormatHeaderType.Cat2, new string[] { "c2" });
            AutoFormat.ForceFormat(bCat3, FormatHeaderType.Cat3, new string[] { "c3" });
            AutoFormat.ForceFormat(bCat4, FormatHeaderType.Cat4, new string[] { "c4" });
            AutoFormat.ForceFormat(bMarque, FormatHeaderType.MarqueU, new string[] { "mf" });
            AutoFormat.ForceFormat(bCol, FormatHeaderType.Col, new string[] { "col" });
            AutoFormat.ForceFormat(bLibelleCrit, FormatHeaderType.Standard, new string[] { "c" });
            AutoFormat.ForceFormat(bSaison, FormatHeaderType.Saison, new string[] { "s" });

            // Menu
            this.ContextMenu = VMenue;
            // Menu item label goes through the translation pack, like the window title and the
            // tooltip below.
            AnnulationCollection = new VMenuItem(LoadResources.LoadPack.Translate("Annuler la liste des modèles"));
            AnnulationCollection.Click += new EventHandler(AnnulationCollection_Click);
            VMenue.MenuItems.Add(AnnulationCollection);

            //Valeurs par défaut pour le Control de recherche
            avRecherche.Champ = "m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle";
            avRecherche.ProStyle = _Transform;
            avRecherche.Distinct = true;
            avRecherche.IgnoreRef = "";
            avRecherche.ModeCreation = true;
            // The internal reference and the reference field both name c.no_critmod, the same
            // column SQLRecherche selects, so ids from _ListeNo can be assigned to Choix directly.
            avRecherche.RefInterne = "c.no_critmod";
            avRecherche.SQLAddJointure = "LEFT JOIN critmod AS c ON(m.no_modele = c.no_modele) LEFT JOIN niveau1 AS n1 ON(c.no_niveau1 = n1.no_niveau1) LEFT JOIN niveau2 AS n2 ON(c.no_niveau2 = n2.no_niveau2) LEFT JOIN niveau3 AS n3 ON(c.no_niveau3 = n3.no_niveau3) LEFT JOIN niveau4 AS n4 ON(c.no_niveau4 = n4.no_niveau4) ";
            // Every table joined here from modele is a LEFT JOIN, so a model keeps its row even
            // when it has no critmod, collection, season, level or category.
            avRecherche.SqlAddTable = $"modele AS m LEFT JOIN critmod AS c ON (c.no_modele = m.no_modele) LEFT JOIN marque AS mf ON mf.no_marque = m.no_marque LEFT JOIN sous_famille AS rfs ON (rfs.no_sous_famille = m.no_sous_famille) LEFT JOIN collection AS col ON (col.no_collection = c.no_collection) LEFT JOIN saison s ON (s.no_saison = c.no_saison) LEFT JOIN niveau1 AS n1 ON (n1.no_niveau1 = c.no_niveau1) LEFT JOIN niveau2 AS n2 ON (n2.no_niveau2 = c.no_niveau2) LEFT JOIN niveau3 AS n3 ON (n3.no_niveau3 = c.no_niveau3) LEFT JOIN niveau4 AS n4 ON (n4.no_niveau4 = c.no_niveau4) LEFT JOIN categorie1 AS c1 ON (c1.no_categorie1 = m.no_categorie1) LEFT JOIN categorie2 AS c2 ON (c2.no_categorie2 = m.no_categorie2) LEFT JOIN categorie3 AS c3 ON (c3.no_categorie3 = m.no_categorie3) LEFT JOIN categorie4 AS c4 ON (c4.no_categorie4 = m.no_categorie4)";
            avRecherche.SqlChampDeReference = "c.no_critmod";
            // Default condition excludes quarantined models and quarantined critmod rows; the
            // No_Fournisseur setter restores this same value when the supplier is cleared.
            avRecherche.SQLAddCondition = "and m.quarantaine = 0 and c.quarantaine = 0";
            avRecherche.Table = "modele as m";
            avRecherche.Titre = LoadResources.LoadPack.Translate("Sélection d'un modèle");
            vTooltip1.SetToolTip(avRecherche, LoadResources.LoadPack.Translate("Critère recherché"));
            // FixedHeight keeps the control at one line high when it is resized.
            SetStyle(ControlStyles.FixedHeight, true);
        }

        /// <summary>
        /// Builds the display text of a row from the five Champ fields: the model code in upper
        /// case, then the four level labels passed through FormatString.Style, all combined by
        /// FormatString.SansChaineVide. Each field is cast to string, so the reader must supply
        /// string values at positions 0 to 4.
        /// </summary>
        private string _Transform(IParamsValues UserParams, IDonneeTransform IDonneeTransform, object[] Reader)
        {
            // Styles
            return TemplateObjet.API.FormatString.SansChaineVide(new string[] { ((string)Reader[0]).ToUpper(),
                TemplateObjet.API.FormatString.Style((string)Reader[1]),
                TemplateObjet.API.FormatString.Style((string)Reader[2]),
                TemplateObjet.API.FormatString.Style((string)Reader[3]),
                TemplateObjet.API.FormatString.Style((string)Reader[4])
                });
        }

        /// <summary>
        /// Double les apostrophes d'une valeur insérée dans une requête SQL
        /// </summary>
        private static string EchapperSql(string valeur)
        {
            // Doubling apostrophes turns A'B into A''B inside a quoted SQL literal; null is
            // returned unchanged.
            return valeur == null ? null : valeur.Replace("'", "''");
        }

        /// <summary>
        /// Discards the navigation list but leaves _Index as it is. Both buttons are disabled, and
        /// EvNewListModele is raised with the menu item as sender.
        /// </summary>
        void AnnulationCollection_Click(object sender, EventArgs e)
        {
            // With a null list, OnSuivant and OnPrecedent no longer change the choice.
            _ListeNo = null;
            this.vPrecedent.Enabled = false;
            this.vSuivant.Enabled = false;

            if (EvNewListModele != null)
                EvNewListModele(sender, e);
        }

        private void vButtonFS_Click(object sender, EventArgs e)
        {
            // The stock sheet form is created from its type name at run time; if that type cannot
            // be loaded, Type.GetType returns null and Activator.CreateInstance throws.
            VForm Fiche = Activator.CreateInstance(Type.GetType("FicheStock.FSMere, RepDaemon")) as VForm;
            // The form receives the filter component of the filter button, so it starts from the
            // same filtered set as this control.
            Fiche.ParamPlug = new object[] { PluginSelectList.TypeParam.TP_DATATABLE, filtreBouton1.FilterComponent, null };
            ((IFormLierFiche)(object)Fiche).ActiveSelectModele();
            // Raised before the form is shown, with the form as sender, so subscribers can adjust
            // it.
            if (EvAvantOpenFicheStock != null)
                EvAvantOpenFicheStock(Fiche, EventArgs.Empty);

            // Subscribing before ShowOwned ensures that the return from the sheet is caught by
            // FicheStock_ApresParentReactive.
            Fiche.ApresParentReactive += new EventHandler(FicheStock_ApresParentReactive);
            Fiche.ShowOwned(FindForm());
        }

        private void FicheStock_ApresParentReactive(object sender, EventArgs e)
        {
            Form f = (Form)sender;
            // Any result other than Cancel copies the sheet's selected id into the search control
            // through the overridable ReturneFicheStock.
            if (f.DialogResult != DialogResult.Cancel)
            {
                avRecherche.Choix = ReturneFicheStock((IFormLierFiche)sender);
            }
        }

        private void vPrecedent_Click(object sender, EventArgs e)
        {
            OnPrecedent();
        }

        private void vSuivant_Click(object sender, EventArgs e)
        {
            OnSuivant();
        }

        /// <summary>
        /// Méhode à appeller lorsque l'ont souhaite séléctionner le modèle suivant de la liste 
        /// provoqué par la touche PageDown ou l'affectation de la touche Suivant
        /// </summary>
        public void OnSuivant()
        {
            // Moves forward one entry and clamps at the end. With five ids: _Index -1 becomes 0, 2
            // becomes 3, and 4 stays 4, which re-assigns the same last id. Without a list, only
            // the buttons are refreshed.
            if (_ListeNo != null)
            {
                if (_Index < _ListeNo.Count - 1)
                {
                    if (_Index < 0)
                        _Index = 0;
                    else
                        _Index++;
                }
                else
                    _Index = _ListeNo.Count - 1;

                avRecherche.Choix = _ListeNo[_Index];
            }

            _ControlBouton();
        }

        /// <summary>
        /// Méhode à appeller lorsque l'ont souhaite séléctionner le modèle précédent de la liste 
        /// provoqué par la touche PageUp ou l'affectation de la touche Précédent
        /// </summary>
        public void OnPrecedent()
        {
            // Moves back one entry and clamps at both ends. With five ids: 3 becomes 2, and an
            // index of 5 or more becomes 4. An index of 0 or -1 becomes 0, which selects the first
            // id.
            if (_ListeNo != null)
            {
                if (_Index > 0)
                {
                    if (_Index >= _ListeNo.Count)
                        _Index = _ListeNo.Count - 1;
                    else
                        _Index--;
                }
                else
                    _Index = 0;

                avRecherche.Choix = _ListeNo[_Index];
            }

            _ControlBouton();
        }

        /// <summary>
        /// Méthode d'activation / désactivation des bouton précédant et suivant
        /// </summary>
        private void _ControlBouton()
        {
            // Previous is enabled from _Index alone; Next needs a list and a position before its
            // last entry.
            vPrecedent.Enabled = (_Index > 0);
            vSuivant.Enabled = (_ListeNo != null && _Index < _ListeNo.Count - 1);
        }

        private void avRecherche_ApresSelectionParBouton(Object source, BrowseEventDataArgs e)
        {
            if (ApresSelectionParBouton != null)
                ApresSelectionParBouton(source, e);
        }

        private void avRecherche_AvNonValidated(object sender, EventArgs e)
        {
            if (AvNonValidated != null)
                AvNonValidated(sender, e);
        }

        private void avRecherche_AvValidated(object sender, EventArgs e)
        {
            if (AvValidated != null)
                AvValidated(sender, e);
        }

        private void avRecherche_DataChanged(object sender, EventArgs e)
        {
            if (DataChanged != null)
                DataChanged(sender, e);
        }

        private void avRecherche_DataValidated(object sender, EventArgs e)
        {
            if (DataValidated != null)
                DataValidated(sender, e);

            // After a validated choice, navigation continues from the position of the chosen id.
            // An id that is not in the list (IndexOf gives -1), or that is at position 0, leaves
            // _Index unchanged. The events above are raised before this update.
            if (_ListeNo != null)
            {
                int _IndexTemporaire = _ListeNo.IndexOf(avRecherche.Choix);
                if (_IndexTemporaire > 0)
                    _Index = _IndexTemporaire;
            }
        }

        /// <summary>
        /// Méthode de réinitialisation du control
        /// </summary>
        public void ResetObject()
        {
            avRecherche.ResetObject();
        }

        private void AvSelect_Load(object sender, EventArgs e)
        {
            // Nothing is loaded in the designer; at run time the list is read only when AutoLoad
            // is true.
            if (Params.DesignMode)
                return;

            if (_AutoLoad)
                Lecture();
        }

        public void Lecture()
        {
            // Runs only when the user's settings ask for list preloading, outside design mode, and
            // while LectureAuto is true; otherwise the current list stays as it is.
            if (CurrentUser.Params.LocalComportement.PreChargementListe && !Params.DesignMode && LectureAuto)
            {
                // The control stays disabled while the list loads, which prevents browsing a list
                // that is being replaced. The completion handler re-enables it, after a failed
                // load too.
                Enabled = false;
                // The treatment is started by BeginExecute with the owning form; its procedure
                // runs the query and its completion handler applies the result to the control.
                DesignProgress.Traitment t = new DesignProgress.Traitment();
                t.TraitmentProc +=
                    delegate (DesignProgress.Traitment Source, TemplateObjet.ProgressStats Stats)
                    {
                        // The query comes from the overridable SQLRecherche and runs on the SGBDM
                        // connection list.
                        SQLDirectReader SQLDR = new SQLDirectReader(LienSGBDM.SGBDM.ListeConnexions, SQLRecherche());
                        SQLDR.DatasTraitment +=
                            delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                            {
                                // Each row's first column, c.no_critmod, is read as a string, and
                                // the list passes back through the reader's ContextReturnData to
                                // the treatment's ContextReturnData.
                                List<string> _ListeNoTemp = new List<string>();
                                while (SqlDataResult.DataReader.Read())
                                    _ListeNoTemp.Add(SqlDataResult.DataReader.GetString(0));
                                Reader.ContextReturnData = _ListeNoTemp;
                            };
                        SQLDR.Execute(Source);
                        Source.ContextReturnData = SQLDR.ContextReturnData;
                    };
                t.TraitmentComplete +=
                    delegate (DesignProgress.Traitment Source, Exception Error, ref bool ExceptionHandled)
                    {
                        // When the load fails, the previous list, index and buttons are kept, and
                        // EvNewListModele is not raised.
                        if (Error == null)
                        {
                            // _Index is reset to 0 before the branches, so a new list always
                            // starts at the first entry unless AutoSelect is off.
                            _ListeNo = (List<string>)Source.ContextReturnData;
                            _Index = 0;

                            if (_ListeNo != null)
                            {
                                // A non-empty list enables only Next, because position 0 has no
                                // previous entry.
                                if (_ListeNo.Count > 0)
                                {
                                    vPrecedent.Enabled = false;
                                    vSuivant.Enabled = true;
                                    if (_AutoSelect)
                                        avRecherche.Choix = _ListeNo[_Index];
                                    else
                                        _Index = -1;
                                }
                                else
                                {
                                    vPrecedent.Enabled = false;
                                    vSuivant.Enabled = false;
                                    // An empty result is stored as null so that navigation and
                                    // _ControlBouton treat it the same as having no list.
                                    _ListeNo = null;
                                }
                            }
                            else
                            {
                                vPrecedent.Enabled = false;
                                vSuivant.Enabled = false;
                                _ListeNo = null;
                            }

                            // Raised only after a successful load, once the list and the buttons
                            // have been updated.
                            if (EvNewListModele != null)
                                EvNewListModele(this, EventArgs.Empty);
                        }
                        Enabled = true;
                    };
                t.BeginExecute(FindForm());
            }
        }

        private void controlCodeBarres_EvRechercheTerminee(object sender, EventArgsSelect e)
        {
            if (EvRechercheTerminee != null)
                EvRechercheTerminee(sender, e);
        }

        /// <summary>
        /// Selectionne la totalité du texte contenue dans le control
        /// </summary>
        public void SelectAll()
        {
            avRecherche.SelectAll();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // PageUp and PageDown are always consumed (return true) so that inner controls never
            // receive them; they move through the list only while focus is inside this control.
            // All other keys go to the base class.
            switch (keyData)
            {
                case Keys.PageUp :
                    if (ContainsFocus)
                    {
                        OnPrecedent();
                    }

                    return true;

                case Keys.PageDown:

                    if (ContainsFocus)
                    {
                        OnSuivant();
                    }

                    return true;
            }
    
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Method servant a modifier le text et le Choix du control de recherche sans lancer la méthode active...
        /// </summary>
        /// <param name="Choix">Choix</param>
        /// <param name="Text">Text</param>
        public void ReInitFields(string Choix, string Text)
        {
            // Sets the choice and the text together through FixeValeur and clears the barcode
            // field; _Index and the list are not changed.
            avRecherche.FixeValeur(Choix, Text);
            controlCodeBarres.Text = "";
        }

        /// <summary>
        /// Méthode permettant de modifié la référence du control de recherche suite à l'ouverture de la
        /// fiche stock
        /// </summary>
        /// <param name="FSMere"></param>
        /// <returns></returns>
        public virtual string ReturneFicheStock(IFormLierFiche FSMere)
        {
            // Virtual so a derived control can take a different reference from the stock sheet;
            // the base class returns the sheet's selected critmod id.
            return FSMere.NoCritModSelected;
        }

        /// <summary>
        /// Requête SQL utilisateur pour la lecture des modèles
        /// </summary>
        /// <returns>Requête SQL</returns>
        public virtual string SQLRecherche()
        {
            // SELECT and joins that the filter component is given through FilterQuery before its
            // SQLFilter is read, so the filter is built against these aliases.
            string _Tables = @"SELECT c.no_critmod FROM modele AS m LEFT JOIN critmod AS c ON(c.no_modele = m.no_modele) LEFT JOIN niveau1 AS n1 ON (n1.no_niveau1 = c.no_niveau1) LEFT JOIN niveau2 AS n2 ON (n2.no_niveau2 = c.no_niveau2) LEFT JOIN niveau3 AS n3 ON (n3.no_niveau3 = c.no_niveau3) LEFT JOIN niveau4 AS n4 ON (n4.no_niveau4 = c.no_niveau4)  ";
            filtreBouton1.FilterComponent.FilterQuery(_Tables);
            string FiltreEnCours = filtreBouton1.FilterComponent.SQLFilter;
            // Without a user filter, only the quarantine exclusions are applied; when a filter is
            // set, this method adds none of its own.
            if (FiltreEnCours == "")
                FiltreEnCours = "c.quarantaine = 0 AND m.quarantaine = 0";

            //ajout filtre fournisseur
            if (this._No_Fournisseur != "")
            {
                // With supplier A'B and no filter, the WHERE clause reads: c.quarantaine = 0 AND
                // m.quarantaine = 0 AND m.no_marque IN(... = 'A''B') AND c.no_critmod IS NOT NULL.
                FiltreEnCours += $" AND m.no_marque IN(SELECT lfm.no_marque FROM lienfourmarque AS lfm  WHERE lfm.no_fournisseur = '{EchapperSql(this._No_Fournisseur)}')";
            }
            
            // IS NOT NULL drops models that the LEFT JOIN returned without any critmod row. The
            // ORDER BY matches the Champ fields, so the list follows the display order.
            string _SQLTemp = _Tables + $"WHERE {FiltreEnCours} AND c.no_critmod IS NOT NULL ORDER BY m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle";

            return _SQLTemp;
        }

        /// <summary>
        /// Se produit lorsque l'utilisateur a choisi un filtre
        /// </summary>
        private void filtreBouton1_SelectedFilter(object sender, EventArgs e)
        {
            // The event is raised first, then the list is reloaded with the new filter.
            if (SelectedFilter != null)
                SelectedFilter(sender, e);

            Lecture();
        }

        /// <summary>
        /// Méthode permettant affecter à la liste un nouveau Filter
        /// </summary>
        /// <param name="FilterComponent"></param>
        public void SetFilterComponent(FilterComponent FilterComponent)
        {
            // A null filter is ignored, without a reload.
            if (FilterComponent == null)
                return;

            // Only the XML definition is copied, so the filter button keeps its own component,
            // which SQLRecherche and the selection window read.
            this.filtreBouton1.FilterComponent.XMLFilter = FilterComponent.XMLFilter;

            Lecture();
        }

        private void avRecherche_Validated(object sender, EventArgs e)
        {
            if (EvValidated != null)
                EvValidated(sender, e);
        }

        /// <summary>
        /// Hides Control.Focus and sends focus to the search box; it applies only when the call is
        /// made through a reference of this type.
        /// </summary>
        public new void Focus()
        {
            avRecherche.Focus();
        }

        private void avRecherche_EvAvantAppelleFenetreSelection(object sender, EventArgs e)
        {
            // Gives the selection window the same filter component as the list before it opens, so
            // both show the same records.
            avRecherche.FilterComponent = filtreBouton1.FilterComponent;
        }

        /// <summary>
        /// Méthode permettant de savoir si l'utilisateur à décider de filtrer la liste d'origine
        /// </summary>
        /// <returns></returns>
        public bool IsFiltre()
        {
            // Reports the filter button's state, whether or not the list was reloaded after the
            // filter changed.
            return filtreBouton1.IsFiltre;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container, which holds the filter component created with it,
            // then the base control.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout of the search box, navigation buttons, filter button and barcode field.
        /// Several search settings set here (Champ, RefInterne, Table, SqlAddTable,
        /// SqlChampDeReference) are replaced by the constructor just after this method returns.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AvSelectCritere));
            this.vLabelCodeModele = new VLabel();
            this.avRecherche = new AvRecherche();
            this.bModele = new BrowseColumnHeader();
            this.n1 = new BrowseColumnHeader();
            this.n2 = new BrowseColumnHeader();
            this.n3 = new BrowseColumnHeader();
            this.n4 = new BrowseColumnHeader();
            this.bLibelle = new BrowseColumnHeader();
            this.bRfs = new BrowseColumnHeader();
            this.bCat1 = new BrowseColumnHeader();
            this.bCat2 = new BrowseColumnHeader();
            this.bCat3 = new BrowseColumnHeader();
            this.bCat4 = new BrowseColumnHeader();
            this.bMarque = new BrowseColumnHeader();
            this.bLibelleCrit = new BrowseColumnHeader();
            this.bCol = new BrowseColumnHeader();
            this.bSaison = new BrowseColumnHeader();
            this.bDateLiv = new BrowseColumnHeader();
            this.bCodeRef = new BrowseColumnHeader();
            this.vButtonFS = new VButton();
            this.vPrecedent = new VButton();
            this.vSuivant = new VButton();
            this.vTooltip1 = new VTooltip();
            this.controlCodeBarres = new ControlCode();
            this.vLabelCodeBarres = new VLabel();
            this.filtreBouton1 = new FiltreBouton();
            this.frontEndFilterComponent1 = new FrontEndFilterComponent(this.components);
            this.SuspendLayout();
            // 
            // vLabelCodeModele
            // 
            this.vLabelCodeModele.AutoSize = true;
            this.vLabelCodeModele.BackColor = System.Drawing.SystemColors.Control;
            this.vLabelCodeModele.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabelCodeModele.Location = new System.Drawing.Point(-2, 4);
            this.vLabelCodeModele.Name = "vLabelCodeModele";
            this.vLabelCodeModele.Size = new System.Drawing.Size(69, 13);
            this.vLabelCodeModele.TabIndex = 1;
            this.vLabelCodeModele.Text = "Code &modèle";
            this.vTooltip1.SetToolTip(this.vLabelCodeModele, "");
            // 
            // avRecherche
            // 
            this.avRecherche.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.avRecherche.BackColor = System.Drawing.SystemColors.Control;
            this.avRecherche.BaseModifier = "";
            this.avRecherche.Champ = "code_modele";
            this.avRecherche.Columns.AddRange(new BColumnHeader[] {
            this.bModele,
            this.n1,
            this.n2,
            this.n3,
            this.n4,
            this.bLibelle,
            this.bRfs,
            this.bCat1,
            this.bCat2,
            this.bCat3,
            this.bCat4,
            this.bMarque,
            this.bLibelleCrit,
            this.bCol,
            this.bSaison,
            this.bDateLiv,
            this.bCodeRef});
            this.avRecherche.Distinct = true;
            this.avRecherche.Font = new System.Drawing.Font("Segoe UI Historic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.avRecherche.FormSize = new System.Drawing.Size(400, 200);
            this.avRecherche.GuidBrowse = "{43A4D0ED-2B5C-4319-963A-6AA592918C28}";
            this.avRecherche.IgnoreRef = "";
            this.avRecherche.Location = new System.Drawing.Point(72, 0);
            this.avRecherche.MaxLength = 32767;
            this.avRecherche.ModeCreation = true;
            this.avRecherche.Name = "avRecherche";
            this.avRecherche.PreActiveRechereche = false;
            this.avRecherche.RefInterne = "no_modele";
            this.avRecherche.Size = new System.Drawing.Size(176, 22);
            this.avRecherche.SqlAddTable = resources.GetString("avRecherche.SqlAddTable");
            this.avRecherche.SqlAddWhere = "c.quarantaine = 0";
            this.avRecherche.SqlChampDeReference = "m.no_modele";
            this.avRecherche.TabIndex = 2;
            this.avRecherche.Table = "modele";
            this.avRecherche.Titre = "";
            this.vTooltip1.SetToolTip(this.avRecherche, "Modèle recherché");
            this.avRecherche.ApresSelectionParBouton += new ManagingParent.SelectEventHandler(this.avRecherche_ApresSelectionParBouton);
            this.avRecherche.EvAvantAppelleFenetreSelection += new System.EventHandler(this.avRecherche_EvAvantAppelleFenetreSelection);
            this.avRecherche.DataChanged += new System.EventHandler(this.avRecherche_DataChanged);
            this.avRecherche.DataValidated += new System.EventHandler(this.avRecherche_DataValidated);
            this.avRecherche.AvValidated += new System.EventHandler(this.avRecherche_AvValidated);
            this.avRecherche.AvNonValidated += new System.EventHandler(this.avRecherche_AvNonValidated);
            this.avRecherche.Validated += new System.EventHandler(this.avRecherche_Validated);
            // 
            // bModele
            // 
            this.bModele.AutoGt = true;
            this.bModele.ChampSQL = "m.code_modele";
            this.bModele.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bModele.ColForeColor = System.Drawing.Color.Black;
            this.bModele.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bModele.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bModele.IconPackImg = null;
            this.bModele.ImageIndex = 0;
            this.bModele.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bModele.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bModele.Text = "Code modèle";
            this.bModele.Width = 90;
            // 
            // n1
            // 
            this.n1.AutoGt = true;
            this.n1.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.n1.ColForeColor = System.Drawing.Color.Black;
            this.n1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.n1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.n1.IconPackImg = null;
            this.n1.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.n1.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // 
            // n2
            // 
            this.n2.AutoGt = true;
            this.n2.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.n2.ColForeColor = System.Drawing.Color.Black;
            this.n2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.n2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.n2.IconPackImg = null;
            this.n2.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.n2.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // 
            // n3
            // 
            this.n3.AutoGt = true;
            this.n3.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.n3.ColForeColor = System.Drawing.Color.Black;
            this.n3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.n3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.n3.IconPackImg = null;
            this.n3.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.n3.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // 
            // n4
            // 
            this.n4.AutoGt = true;
            this.n4.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.n4.ColForeColor = System.Drawing.Color.Black;
            this.n4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.n4.ForeColor = System.Drawing.SystemColors.ControlText;
            this.n4.IconPackImg = null;
            this.n4.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.n4.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // 
            // bLibelle
            // 
            this.bLibelle.AutoGt = true;
            this.bLibelle.ChampSQL = "m.libelle";
            this.bLibelle.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bLibelle.ColForeColor = System.Drawing.Color.Black;
            this.bLibelle.ColonneEdit = true;
            this.bLibelle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bLibelle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bLibelle.IconPackImg = null;
            this.bLibelle.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bLibelle.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bLibelle.Text = "Libellé";
            this.bLibelle.Width = 100;
            // 
            // bRfs
            // 
            this.bRfs.AutoGt = true;
            this.bRfs.ChampSQL = "rfs.libelle";
            this.bRfs.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bRfs.ColForeColor = System.Drawing.Color.Black;
            this.bRfs.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bRfs.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bRfs.IconPackImg = null;
            this.bRfs.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bRfs.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bRfs.Text = "Sous famille";
            this.bRfs.Width = 75;
            // 
            // bCat1
            // 
            this.bCat1.AutoGt = true;
            this.bCat1.ChampSQL = "c1.libelle";
            this.bCat1.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCat1.ColForeColor = System.Drawing.Color.Black;
            this.bCat1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCat1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bCat1.IconPackImg = null;
            this.bCat1.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bCat1.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCat1.Text = "Catégorie 1";
            this.bCat1.Width = 60;
            // 
            // bCat2
            // 
            this.bCat2.AutoGt = true;
            this.bCat2.ChampSQL = "c2.libelle";
            this.bCat2.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCat2.ColForeColor = System.Drawing.Color.Black;
            this.bCat2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCat2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bCat2.IconPackImg = null;
            this.bCat2.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bCat2.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCat2.Text = "Catégorie 2";
            this.bCat2.Width = 60;
            // 
            // bCat3
            // 
            this.bCat3.AutoGt = true;
            this.bCat3.ChampSQL = "c3.libelle";
            this.bCat3.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCat3.ColForeColor = System.Drawing.Color.Black;
            this.bCat3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCat3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bCat3.IconPackImg = null;
            this.bCat3.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bCat3.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCat3.Text = "Catégorie 3";
            this.bCat3.Width = 60;
            // 
            // bCat4
            // 
            this.bCat4.AutoGt = true;
            this.bCat4.ChampSQL = "c4.libelle";
            this.bCat4.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCat4.ColForeColor = System.Drawing.Color.Black;
            this.bCat4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCat4.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bCat4.IconPackImg = null;
            this.bCat4.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bCat4.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCat4.Text = "Catégorie 4";
            this.bCat4.Width = 60;
            // 
            // bMarque
            // 
            this.bMarque.AutoGt = true;
            this.bMarque.ChampSQL = "mf.nom";
            this.bMarque.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bMarque.ColForeColor = System.Drawing.Color.Black;
            this.bMarque.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bMarque.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bMarque.IconPackImg = null;
            this.bMarque.ImageIndex = 0;
            this.bMarque.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bMarque.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bMarque.Text = "Marque";
            this.bMarque.Width = 75;
            // 
            // bLibelleCrit
            // 
            this.bLibelleCrit.AutoGt = true;
            this.bLibelleCrit.ChampSQL = "c.libelle";
            this.bLibelleCrit.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bLibelleCrit.ColForeColor = System.Drawing.Color.Black;
            this.bLibelleCrit.ColonneEdit = true;
            this.bLibelleCrit.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bLibelleCrit.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bLibelleCrit.IconPackImg = null;
            this.bLibelleCrit.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bLibelleCrit.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bLibelleCrit.Text = "Critère";
            this.bLibelleCrit.Width = 100;
            // 
            // bCol
            // 
            this.bCol.AutoGt = true;
            this.bCol.ChampSQL = "col.libelle";
            this.bCol.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bCol.ColForeColor = System.Drawing.Color.Black;
            this.bCol.ColonneEdit = true;
            this.bCol.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCol.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bCol.IconPackImg = null;
            this.bCol.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bCol.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCol.Text = "Collection";
            this.bCol.Width = 60;
            // 
            // bSaison
            // 
            this.bSaison.AutoGt = true;
            this.bSaison.ChampSQL = "s.libelle";
            this.bSaison.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bSaison.ColForeColor = System.Drawing.Color.Black;
            this.bSaison.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bSaison.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bSaison.IconPackImg = null;
            this.bSaison.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bSaison.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bSaison.Text = "Saison";
            this.bSaison.Width = 50;
            // 
            // bDateLiv
            // 
            this.bDateLiv.AutoGt = true;
            this.bDateLiv.ChampSQL = "c.Derniere_Date_Liv";
            this.bDateLiv.ColAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.bDateLiv.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bDateLiv.ColForeColor = System.Drawing.Color.Black;
            this.bDateLiv.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bDateLiv.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bDateLiv.FormatChamp = ColumnCasing.Date;
            this.bDateLiv.IconPackImg = null;
            this.bDateLiv.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bDateLiv.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bDateLiv.Text = "Date de dernière livraison";
            this.bDateLiv.Width = 90;
            // 
            // bCodeRef
            // 
            this.bCodeRef.AutoGt = true;
            this.bCodeRef.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.bCodeRef.ColForeColor = System.Drawing.Color.Black;
            this.bCodeRef.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCodeRef.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bCodeRef.IconPackImg = null;
            this.bCodeRef.ImageIndex = 0;
            this.bCodeRef.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bCodeRef.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCodeRef.Width = 90;
            // 
            // vButtonFS
            // 
            this.vButtonFS.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.vButtonFS.IconSize = 14;
            this.vButtonFS.ImageFromIconPack = "fstock";
            this.vButtonFS.Location = new System.Drawing.Point(395, 0);
            this.vButtonFS.MultiLineLabel = true;
            this.vButtonFS.Name = "vButtonFS";
            this.vButtonFS.Size = new System.Drawing.Size(21, 21);
            this.vButtonFS.TabIndex = 3;
            this.vButtonFS.TabStop = false;
            this.vTooltip1.SetToolTip(this.vButtonFS, "Fiche stock du modèle sélectionné");
            this.vButtonFS.UseVisualStyleBackColor = true;
            this.vButtonFS.Click += new System.EventHandler(this.vButtonFS_Click);
            // 
            // vPrecedent
            // 
            this.vPrecedent.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.vPrecedent.Enabled = false;
            this.vPrecedent.IconSize = 32;
            this.vPrecedent.ImageFromIconPack = "sqlpc_back";
            this.vPrecedent.Location = new System.Drawing.Point(254, 0);
            this.vPrecedent.MultiLineLabel = true;
            this.vPrecedent.Name = "vPrecedent";
            this.vPrecedent.Size = new System.Drawing.Size(21, 21);
            this.vPrecedent.TabIndex = 4;
            this.vPrecedent.TabStop = false;
            this.vTooltip1.SetToolTip(this.vPrecedent, "Modèle précédent");
            this.vPrecedent.UseVisualStyleBackColor = true;
            this.vPrecedent.Click += new System.EventHandler(this.vPrecedent_Click);
            // 
            // vSuivant
            // 
            this.vSuivant.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.vSuivant.Enabled = false;
            this.vSuivant.IconSize = 32;
            this.vSuivant.ImageFromIconPack = "sqlpc_play";
            this.vSuivant.Location = new System.Drawing.Point(276, 0);
            this.vSuivant.MultiLineLabel = true;
            this.vSuivant.Name = "vSuivant";
            this.vSuivant.Size = new System.Drawing.Size(21, 21);
            this.vSuivant.TabIndex = 5;
            this.vSuivant.TabStop = false;
            this.vTooltip1.SetToolTip(this.vSuivant, "Modèle suivant");
            this.vSuivant.UseVisualStyleBackColor = true;
            this.vSuivant.Click += new System.EventHandler(this.vSuivant_Click);
            // 
            // vTooltip1
            // 
            this.vTooltip1.AutoPopDelay = 5000;
            this.vTooltip1.ToolTipTitle = "";
            this.vTooltip1.UseAnimation = true;
            // 
            // controlCodeBarres
            // 
            this.controlCodeBarres.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.controlCodeBarres.Champs = "code";
            this.controlCodeBarres.ForceColor = false;
            this.controlCodeBarres.KeepDisplay = false;
            this.controlCodeBarres.Location = new System.Drawing.Point(493, 0);
            this.controlCodeBarres.Name = "controlCodeBarres";
            this.controlCodeBarres.Size = new System.Drawing.Size(156, 20);
            this.controlCodeBarres.SupportTransparency = false;
            this.controlCodeBarres.TabIndex = 9;
            this.controlCodeBarres.TextInterieur = "Rechercher par codes...";
            this.vTooltip1.SetToolTip(this.controlCodeBarres, "");
            this.controlCodeBarres.TypeRecherche = TypeRecherche.CritMod;
            this.controlCodeBarres.EvRechercheTerminee += new System.EventHandler<EventArgsSelect>(this.controlCodeBarres_EvRechercheTerminee);
            // 
            // vLabelCodeBarres
            // 
            this.vLabelCodeBarres.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.vLabelCodeBarres.AutoSize = true;
            this.vLabelCodeBarres.BackColor = System.Drawing.SystemColors.Control;
            this.vLabelCodeBarres.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabelCodeBarres.Location = new System.Drawing.Point(422, 4);
            this.vLabelCodeBarres.Name = "vLabelCodeBarres";
            this.vLabelCodeBarres.Size = new System.Drawing.Size(64, 13);
            this.vLabelCodeBarres.TabIndex = 8;
            this.vLabelCodeBarres.Text = "Code &barres";
            this.vTooltip1.SetToolTip(this.vLabelCodeBarres, "");
            // 
            // filtreBouton1
            // 
            this.filtreBouton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.filtreBouton1.BackColor = System.Drawing.SystemColors.Control;
            this.filtreBouton1.ButtonType = FiltreBouton.FilterButtonType.Standard;
            this.filtreBouton1.FilterComponent = this.frontEndFilterComponent1;
            this.filtreBouton1.Location = new System.Drawing.Point(297, -6);
            this.filtreBouton1.Name = "filtreBouton1";
            this.filtreBouton1.Size = new System.Drawing.Size(97, 33);
            this.filtreBouton1.TabIndex = 10;
            this.vTooltip1.SetToolTip(this.filtreBouton1, "Filtre des modèles de la liste ci dessous");
            this.filtreBouton1.SelectedFilter += new System.EventHandler(this.filtreBouton1_SelectedFilter);
            // 
            // frontEndFilterComponent1
            // 
            this.frontEndFilterComponent1.IncludeQuarantineDatas = Filters.Extractor.Filters.QuarantineState.Exclude;
            this.frontEndFilterComponent1.Name_OwnedFilter = "";
            this.frontEndFilterComponent1.No_OwnedFilter = "";
            this.frontEndFilterComponent1.XMLFilter = "";
            // 
            // AvSelectCritere
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.filtreBouton1);
            this.Controls.Add(this.controlCodeBarres);
            this.Controls.Add(this.vLabelCodeBarres);
            this.Controls.Add(this.vSuivant);
            this.Controls.Add(this.vPrecedent);
            this.Controls.Add(this.vButtonFS);
            this.Controls.Add(this.avRecherche);
            this.Controls.Add(this.vLabelCodeModele);
            this.Name = "AvSelectCritere";
            this.Size = new System.Drawing.Size(649, 24);
            this.vTooltip1.SetToolTip(this, "");
            this.Load += new System.EventHandler(this.AvSelect_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
