/*
 * Edits one classification record in a WinForms panel and keeps a MetierClassification business
 * object in step with the controls. On creation, OnOpeningCreation builds the object through
 * SGBDM.Action and then fills the UI. On update, ModificationMetier loads the object and
 * DataLoaded copies it into the controls. Most field handlers write straight back into the object.
 * A second object, _SiClassification, holds the per-website catalogue data and is swapped whenever
 * the website changes. Display options are a dictionary edited through a PropertyGrid adapter,
 * with JSON copy and paste; PrepareData pushes the lookups and options into the object before the
 * base class saves it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using AvForm;
using AvForm.FormFlottante;
using AvTextBox;
using DesignProgress;
using Listes;
using LoadResources;
using LienSGBDM;
using LienSGBDM.UIs;
using logger;
using norteRo.Metier.BaseSetup;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using SqlPhotosCollection;
using TemplateObjet;
using TemplateRecord;
using MelnoBex;
using MelnoBex.Templates;

namespace BaseSetup
{
	public class ParamRFSRFSModif : RecordMetier
	{
		#region Champs privés

		/// <summary>
		/// Static, so shared by every instance of this form. CheckData fills these four lookups
		/// after a valid creation, and OnOpeningCreation uses them to prefill the next new
		/// classification.
		/// </summary>
		private static long? _No_Grille_Taille;

		private static long? _No_Taxe;

		private static long? _No_Saison;

		private static long? _No_Etiquette;

		private VGroupBox vGroupMain;

		private VLabel vLabelFamille;

		private VGroupBox vGroupBoxSF;

		private VLabel vLabelCRFS;

		private VLabel vLabelLibelleSF;

		private SchemaTextBox vTextBoxClassification;

		private VLabel vLabelCodeRFS;

		private VLabel vLabelCodeSF;

		private SchemaTextBox vTextBoxCodeSF;

		private VLabel vLabelGT;

		private AvRechFile avRechercheGT;

		private VLabel vLabelTaxe;

		private AvRechFile avRechercheTVA;

		private VLabel vLabelSaison;

		private IContainer components;

		private AvRechFile avRechercheSaison;

		private AvRechFile avRechercheEtiq;

		private VLabel vLabelEtiq;

		private ConteneurTabForm vContainer;

		private VTabPage tabPage1;

		/// <summary>
		/// Parent classification id received through SetBrowseContext; OnOpeningCreation passes it
		/// to CreateClassification.
		/// </summary>
		internal long? No_ClassificationLien;

		private SchemaTextBox schemaTextBoxCodeDouane;

		private VLabel vLabel1;

		private AvRechFilePlus avRechFilePlus1;

		private VCheckBox vTerminal;

		private AvRechFile avRechFileSite;

		private VGroupBox vGroupBoxSI;

		private VSplitContainer vSplitContainer1;

		private Diaporama diaporama;

		private VNumericUpDown vNumOrdre;

		private VExplainations vExplainations3;

		private VTextBox vTextBox1;

		private VLabel vLabel2;

		private VLabel vLabel3;

		private VTextBox vTextBoxDescription;

		private VLabel vLabel4;

		private SchemaTextBox schemaTextBoxLibelle;

		private VExplainations vExplainations2;

		private VCheckBox vCheckFamille;

		private VTabControl vTabControl1;

		private VTabPage vTabPage1;

		private VTabPage vTabPage2;

		private VCheckBox vCheckUse;

		private PropertyGrid propertyGrid1;

		private SchemaTextBox slibelleCourts;

		private VLabel vLabel5;

		private MetierClassification _MetierClassification;

		private OptionClassificationGridAdapter _OptionsGridAdapter;

		/// <summary>
		/// Option keys offered by the add-option dialog and passed to every
		/// OptionClassificationGridAdapter; filled once in the constructor.
		/// </summary>
		private List<InfoPropriete> listKey = new List<InfoPropriete>();

		private readonly JavaScriptSerializer _OptionsSerializer = new JavaScriptSerializer();

		/// <summary>
		/// Escaped copy of the options built by PrepareOptionsForSave just before it is assigned to
		/// the business object.
		/// </summary>
		private Dictionary<string, MetierClassification.OptionClassification> _OptionsForSave;

		private ToolStrip toolStripOptions;

		private ToolStripButton buttonAjouterOption;

		private ToolStripButton buttonCopierOptionsJson;

		private ToolStripButton buttonCollerOptionsJson;

		/// <summary>
		/// Website-specific catalogue record; null when no website is chosen, in which case
		/// RefreshUI clears and disables the catalogue group.
		/// </summary>
		private MetierClassification.SiClassification _SiClassification;

		#endregion

		#region Constructeurs

		/// <summary>
		/// Constructeur par défaut.
		/// </summary>
		public ParamRFSRFSModif()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
			// Must follow InitializeComponent because it adds buttons to toolStripOptions, which
			// is created there.
			InitializeOptionsEditor();
			// Builds the 135 option keys: 16 fixed ones, GrilleColis1 to 4, 7 more fixed ones,
			// Niveau1 to 4, Categorie1 to 4, ProprieteCritmod1 to 40 and ProprieteModele1 to 60.
			InfoPropriete infoPropriete = new InfoPropriete();
			infoPropriete.Key = "Code_Modele";
			infoPropriete.Libelle = "Code Modèle";
			listKey.Add(infoPropriete);
			InfoPropriete infoPropriete2 = new InfoPropriete();
			infoPropriete2.Key = "LibelleModele";
			infoPropriete2.Libelle = "Libellé modèle";
			listKey.Add(infoPropriete2);
			InfoPropriete infoPropriete3 = new InfoPropriete();
			infoPropriete3.Key = "LibelleCritere";
			infoPropriete3.Libelle = "Libellé critère";
			listKey.Add(infoPropriete3);
			InfoPropriete infoPropriete4 = new InfoPropriete();
			infoPropriete4.Key = "garantielegale";
			infoPropriete4.Libelle = "Garantie légale de conformité";
			listKey.Add(infoPropriete4);
			InfoPropriete infoPropriete5 = new InfoPropriete();
			infoPropriete5.Key = "garantiedure";
			infoPropriete5.Libelle = "Durée légale de conformité";
			listKey.Add(infoPropriete5);
			InfoPropriete infoPropriete6 = new InfoPropriete();
			infoPropriete6.Key = "Fournisseur";
			infoPropriete6.Libelle = "Fournisseur";
			listKey.Add(infoPropriete6);
			InfoPropriete infoPropriete7 = new InfoPropriete();
			infoPropriete7.Key = "Classification";
			infoPropriete7.Libelle = "Classification";
			listKey.Add(infoPropriete7);
			InfoPropriete infoPropriete8 = new InfoPropriete();
			infoPropriete8.Key = "Marque";
			infoPropriete8.Libelle = "Marque";
			listKey.Add(infoPropriete8);
			InfoPropriete infoPropriete9 = new InfoPropriete();
			infoPropriete9.Key = "Pays";
			infoPropriete9.Libelle = "Pays";
			listKey.Add(infoPropriete9);
			InfoPropriete infoPropriete10 = new InfoPropriete();
			infoPropriete10.Key = "Saison";
			infoPropriete10.Libelle = "Saison";
			listKey.Add(infoPropriete10);
			InfoPropriete infoPropriete11 = new InfoPropriete();
			infoPropriete11.Key = "Collection";
			infoPropriete11.Libelle = "Collection";
			listKey.Add(infoPropriete11);
			InfoPropriete infoPropriete12 = new InfoPropriete();
			infoPropriete12.Key = "ZoneModele";
			infoPropriete12.Libelle = "Zone Modèle";
			listKey.Add(infoPropriete12);
			InfoPropriete infoPropriete13 = new InfoPropriete();
			infoPropriete13.Key = "ZoneCritmod";
			infoPropriete13.Libelle = "Zone Critère";
			listKey.Add(infoPropriete13);
			InfoPropriete infoPropriete14 = new InfoPropriete();
			infoPropriete14.Key = "CodeDouane";
			infoPropriete14.Libelle = "Code douane";
			listKey.Add(infoPropriete14);
			InfoPropriete infoPropriete15 = new InfoPropriete();
			infoPropriete15.Key = "Ecotaxe";
			infoPropriete15.Libelle = "Eco taxe";
			listKey.Add(infoPropriete15);
			InfoPropriete infoPropriete16 = new InfoPropriete();
			infoPropriete16.Key = "GrilleColis";
			infoPropriete16.Libelle = "Colis 1";
			listKey.Add(infoPropriete16);
			// i runs from 1 to 4, so keys GrilleColis1 to GrilleColis4 get labels Colis 2 to Colis
			// 5, following the unnumbered GrilleColis labelled Colis 1.
			for (int i = 1; i < 5; i++)
			{
				InfoPropriete infoPropriete17 = new InfoPropriete();
				infoPropriete17.Key = "GrilleColis" + i;
				infoPropriete17.Libelle = "Colis " + (i + 1);
				listKey.Add(infoPropriete17);
			}
			InfoPropriete infoPropriete18 = new InfoPropriete();
			infoPropriete18.Key = "GrilleTaille";
			infoPropriete18.Libelle = "Grille de taille";
			listKey.Add(infoPropriete18);
			InfoPropriete infoPropriete19 = new InfoPropriete();
			infoPropriete19.Key = "Vrac";
			infoPropriete19.Libelle = "Vrac disponible";
			listKey.Add(infoPropriete19);
			InfoPropriete infoPropriete20 = new InfoPropriete();
			infoPropriete20.Key = "Indices";
			infoPropriete20.Libelle = "Indices";
			listKey.Add(infoPropriete20);
			InfoPropriete infoPropriete21 = new InfoPropriete();
			infoPropriete21.Key = "Poids";
			infoPropriete21.Libelle = "Poids";
			listKey.Add(infoPropriete21);
			InfoPropriete infoPropriete22 = new InfoPropriete();
			infoPropriete22.Key = "Longueurs";
			infoPropriete22.Libelle = "Longueur";
			listKey.Add(infoPropriete22);
			InfoPropriete infoPropriete23 = new InfoPropriete();
			infoPropriete23.Key = "Largeurs";
			infoPropriete23.Libelle = "Largeur";
			listKey.Add(infoPropriete23);
			InfoPropriete infoPropriete24 = new InfoPropriete();
			infoPropriete24.Key = "Hauteurs";
			infoPropriete24.Libelle = "Hauteur";
			listKey.Add(infoPropriete24);
			for (int j = 1; j <= 4; j++)
			{
				InfoPropriete infoPropriete25 = new InfoPropriete();
				infoPropriete25.Key = "Niveau" + j;
				// Level labels come from the current user's parameters, so they can differ per
				// user and may be empty.
				infoPropriete25.Libelle = Parametre.CurrentUser.Params.GetString("ParamsClassNameNiv" + j.ToString());
				listKey.Add(infoPropriete25);
			}
			for (int k = 1; k <= 4; k++)
			{
				InfoPropriete infoPropriete26 = new InfoPropriete();
				infoPropriete26.Key = "Categorie" + k;
				infoPropriete26.Libelle = Parametre.CurrentUser.Params.GetString("ParamsClassNameCat" + k.ToString());
				listKey.Add(infoPropriete26);
			}
			for (int m = 1; m <= 40; m++)
			{
				InfoPropriete infoPropriete27 = new InfoPropriete();
				infoPropriete27.Key = "ProprieteCritmod" + m;
				infoPropriete27.Libelle = Parametre.CurrentUser.Params.GetString("ParamsCritNamePropriete" + m.ToString());
				listKey.Add(infoPropriete27);
			}
			for (int n = 1; n <= 60; n++)
			{
				InfoPropriete infoPropriete28 = new InfoPropriete();
				infoPropriete28.Key = "ProprieteModele" + n;
				infoPropriete28.Libelle = Parametre.CurrentUser.Params.GetString("ParamsModNamePropriete" + n.ToString());
				listKey.Add(infoPropriete28);
			}
			// Culture-aware sort on the label; a null label from the user parameters sorts before
			// any text.
			listKey.Sort((InfoPropriete x, InfoPropriete y) => string.Compare(x.Libelle, y.Libelle));
		}

		protected override void Dispose(bool disposing)
		{
			// Managed resources are released only on an explicit Dispose, not from the finalizer
			// path.
			if (disposing)
			{
				if (toolStripOptions != null)
				{
					toolStripOptions.Dispose();
				}
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Code généré par le Concepteur de composants

		/// <summary> 
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.vGroupMain = new MelnoBex.VGroupBox();
			this.vCheckFamille = new MelnoBex.VCheckBox();
			this.avRechFilePlus1 = new AvTextBox.AvRechFilePlus();
			this.vLabelFamille = new MelnoBex.VLabel();
			this.vGroupBoxSF = new MelnoBex.VGroupBox();
			this.slibelleCourts = new LienSGBDM.UIs.SchemaTextBox();
			this.vLabel5 = new MelnoBex.VLabel();
			this.vCheckUse = new MelnoBex.VCheckBox();
			this.vTerminal = new MelnoBex.VCheckBox();
			this.schemaTextBoxCodeDouane = new LienSGBDM.UIs.SchemaTextBox();
			this.vLabel1 = new MelnoBex.VLabel();
			this.avRechercheEtiq = new AvTextBox.AvRechFile();
			this.vLabelEtiq = new MelnoBex.VLabel();
			this.avRechercheSaison = new AvTextBox.AvRechFile();
			this.vLabelSaison = new MelnoBex.VLabel();
			this.vLabelTaxe = new MelnoBex.VLabel();
			this.avRechercheTVA = new AvTextBox.AvRechFile();
			this.vLabelGT = new MelnoBex.VLabel();
			this.avRechercheGT = new AvTextBox.AvRechFile();
			this.vLabelCRFS = new MelnoBex.VLabel();
			this.vLabelLibelleSF = new MelnoBex.VLabel();
			this.vTextBoxClassification = new LienSGBDM.UIs.SchemaTextBox();
			this.vLabelCodeRFS = new MelnoBex.VLabel();
			this.vLabelCodeSF = new MelnoBex.VLabel();
			this.vTextBoxCodeSF = new LienSGBDM.UIs.SchemaTextBox();
			this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
			this.vContainer = new AvForm.FormFlottante.ConteneurTabForm();
			this.tabPage1 = new MelnoBex.VTabPage();
			this.vTabControl1 = new MelnoBex.VTabControl();
			this.vTabPage1 = new MelnoBex.VTabPage();
			this.vGroupBoxSI = new MelnoBex.VGroupBox();
			this.vSplitContainer1 = new MelnoBex.VSplitContainer();
			this.diaporama = new SqlPhotosCollection.Diaporama();
			this.vNumOrdre = new MelnoBex.VNumericUpDown();
			this.vExplainations3 = new MelnoBex.Templates.VExplainations();
			this.vTextBox1 = new MelnoBex.VTextBox();
			this.vLabel2 = new MelnoBex.VLabel();
			this.vLabel3 = new MelnoBex.VLabel();
			this.vTextBoxDescription = new MelnoBex.VTextBox();
			this.vLabel4 = new MelnoBex.VLabel();
			this.schemaTextBoxLibelle = new LienSGBDM.UIs.SchemaTextBox();
			this.vExplainations2 = new MelnoBex.Templates.VExplainations();
			this.avRechFileSite = new AvTextBox.AvRechFile();
			this.vTabPage2 = new MelnoBex.VTabPage();
			this.toolStripOptions = new System.Windows.Forms.ToolStrip();
			this.vGroupMain.SuspendLayout();
			this.vGroupBoxSF.SuspendLayout();
			this.vContainer.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.vTabControl1.SuspendLayout();
			this.vTabPage1.SuspendLayout();
			this.vGroupBoxSI.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.vSplitContainer1)).BeginInit();
			this.vSplitContainer1.Panel1.SuspendLayout();
			this.vSplitContainer1.Panel2.SuspendLayout();
			this.vSplitContainer1.SuspendLayout();
			this.vTabPage2.SuspendLayout();
			this.SuspendLayout();
			// 
			// vGroupMain
			// 
			this.vGroupMain.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.vGroupMain.BackColor = System.Drawing.SystemColors.Control;
			this.vGroupMain.Controls.Add(this.vCheckFamille);
			this.vGroupMain.Controls.Add(this.avRechFilePlus1);
			this.vGroupMain.Controls.Add(this.vLabelFamille);
			this.vGroupMain.Location = new System.Drawing.Point(6, 6);
			this.vGroupMain.Name = "vGroupMain";
			this.vGroupMain.Size = new System.Drawing.Size(458, 44);
			this.vGroupMain.TabIndex = 1;
			this.vGroupMain.TabStop = false;
			this.vGroupMain.Text = "Parent";
			// 
			// vCheckFamille
			// 
			this.vCheckFamille.ImageFromIconPack = null;
			this.vCheckFamille.Location = new System.Drawing.Point(80, 14);
			this.vCheckFamille.Name = "vCheckFamille";
			this.vCheckFamille.Size = new System.Drawing.Size(15, 24);
			this.vCheckFamille.TabIndex = 1;
			this.vToolTip.SetToolTip(this.vCheckFamille, "Définir un parent");
			this.vCheckFamille.UseVisualStyleBackColor = false;
			this.vCheckFamille.CheckedChanged += new System.EventHandler(this.vCheckFamille_CheckedChanged);
			// 
			// avRechFilePlus1
			// 
			this.avRechFilePlus1.BackColor = System.Drawing.SystemColors.Control;
			this.avRechFilePlus1.Enabled = false;
			this.avRechFilePlus1.FormSize = new System.Drawing.Size(0, 0);
			this.avRechFilePlus1.IgnoreRef = "";
			this.avRechFilePlus1.Location = new System.Drawing.Point(101, 16);
			this.avRechFilePlus1.MaxLength = 0;
			this.avRechFilePlus1.Name = "avRechFilePlus1";
			this.avRechFilePlus1.Size = new System.Drawing.Size(348, 23);
			this.avRechFilePlus1.TabIndex = 2;
			this.avRechFilePlus1.TableToUse = AvTextBox.AvRechFile.table.Famille_Modele;
			this.avRechFilePlus1.DataValidated += new System.EventHandler(this.avRechFilePlus1_DataValidated);
			this.avRechFilePlus1.AvNonValidated += new System.EventHandler(this.avRechFilePlus1_AvNonValidated);
			// 
			// vLabelFamille
			// 
			this.vLabelFamille.AutoSize = true;
			this.vLabelFamille.BackColor = System.Drawing.SystemColors.Control;
			this.vLabelFamille.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabelFamille.Location = new System.Drawing.Point(6, 22);
			this.vLabelFamille.Name = "vLabelFamille";
			this.vLabelFamille.Size = new System.Drawing.Size(0, 13);
			this.vLabelFamille.TabIndex = 0;
			// 
			// vGroupBoxSF
			// 
			this.vGroupBoxSF.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.vGroupBoxSF.BackColor = System.Drawing.SystemColors.Control;
			this.vGroupBoxSF.Controls.Add(this.slibelleCourts);
			this.vGroupBoxSF.Controls.Add(this.vLabel5);
			this.vGroupBoxSF.Controls.Add(this.vCheckUse);
			this.vGroupBoxSF.Controls.Add(this.vTerminal);
			this.vGroupBoxSF.Controls.Add(this.schemaTextBoxCodeDouane);
			this.vGroupBoxSF.Controls.Add(this.vLabel1);
			this.vGroupBoxSF.Controls.Add(this.avRechercheEtiq);
			this.vGroupBoxSF.Controls.Add(this.vLabelEtiq);
			this.vGroupBoxSF.Controls.Add(this.avRechercheSaison);
			this.vGroupBoxSF.Controls.Add(this.vLabelSaison);
			this.vGroupBoxSF.Controls.Add(this.vLabelTaxe);
			this.vGroupBoxSF.Controls.Add(this.avRechercheTVA);
			this.vGroupBoxSF.Controls.Add(this.vLabelGT);
			this.vGroupBoxSF.Controls.Add(this.avRechercheGT);
			this.vGroupBoxSF.Controls.Add(this.vLabelCRFS);
			this.vGroupBoxSF.Controls.Add(this.vLabelLibelleSF);
			this.vGroupBoxSF.Controls.Add(this.vTextBoxClassification);
			this.vGroupBoxSF.Controls.Add(this.vLabelCodeRFS);
			this.vGroupBoxSF.Controls.Add(this.vLabelCodeSF);
			this.vGroupBoxSF.Controls.Add(this.vTextBoxCodeSF);
			this.vGroupBoxSF.Location = new System.Drawing.Point(6, 56);
			this.vGroupBoxSF.Name = "vGroupBoxSF";
			this.vGroupBoxSF.Size = new System.Drawing.Size(458, 280);
			this.vGroupBoxSF.TabIndex = 0;
			this.vGroupBoxSF.TabStop = false;
			this.vGroupBoxSF.Text = "Classification";
			// 
			// slibelleCourts
			// 
			this.slibelleCourts.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.slibelleCourts.Champs = "libellecourt";
			this.slibelleCourts.FileSchema = this.TableSchema;
			this.slibelleCourts.ForceColor = false;
			this.slibelleCourts.Location = new System.Drawing.Point(100, 252);
			this.slibelleCourts.Name = "slibelleCourts";
			this.slibelleCourts.Size = new System.Drawing.Size(349, 20);
			this.slibelleCourts.SupportTransparency = false;
			this.slibelleCourts.TabIndex = 19;
			this.slibelleCourts.TextInterieur = "";
			this.vToolTip.SetToolTip(this.slibelleCourts, "Libellé de classification destiné à l\'impression sur les étiquettes.");
			// 
			// vLabel5
			// 
			this.vLabel5.AutoSize = true;
			this.vLabel5.BackColor = System.Drawing.SystemColors.Control;
			this.vLabel5.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabel5.Location = new System.Drawing.Point(6, 255);
			this.vLabel5.Name = "vLabel5";
			this.vLabel5.Size = new System.Drawing.Size(64, 13);
			this.vLabel5.TabIndex = 18;
			this.vLabel5.Text = "Libellé &court";
			// 
			// vCheckUse
			// 
			this.vCheckUse.AutoSize = true;
			this.vCheckUse.ImageFromIconPack = null;
			this.vCheckUse.Location = new System.Drawing.Point(387, 71);
			this.vCheckUse.Name = "vCheckUse";
			this.vCheckUse.Size = new System.Drawing.Size(57, 17);
			this.vCheckUse.TabIndex = 7;
			this.vCheckUse.Text = "Utiliser";
			this.vToolTip.SetToolTip(this.vCheckUse, "Si c\'est vrai, cette classification est utilisable pour la création de produit.");
			this.vCheckUse.UseVisualStyleBackColor = false;
			this.vCheckUse.CheckedChanged += new System.EventHandler(this.vCheckUse_CheckedChanged);
			// 
			// vTerminal
			// 
			this.vTerminal.AutoSize = true;
			this.vTerminal.ImageFromIconPack = null;
			this.vTerminal.Location = new System.Drawing.Point(101, 72);
			this.vTerminal.Name = "vTerminal";
			this.vTerminal.Size = new System.Drawing.Size(216, 17);
			this.vTerminal.TabIndex = 6;
			this.vTerminal.Text = "Fin de la branche (ne peut être modifiée)";
			this.vToolTip.SetToolTip(this.vTerminal, "Fin de la branche de la classification (ne peut être modifiée)");
			this.vTerminal.UseVisualStyleBackColor = false;
			this.vTerminal.CheckedChanged += new System.EventHandler(this.vTerminal_CheckedChanged);
			// 
			// schemaTextBoxCodeDouane
			// 
			this.schemaTextBoxCodeDouane.Affichage = LienSGBDM.UIs.SchemaTextBox.TAffichage.Vide;
			this.schemaTextBoxCodeDouane.Champs = "hscode";
			this.schemaTextBoxCodeDouane.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.schemaTextBoxCodeDouane.FileSchema = this.TableSchema;
			this.schemaTextBoxCodeDouane.ForceColor = false;
			this.schemaTextBoxCodeDouane.Location = new System.Drawing.Point(317, 219);
			this.schemaTextBoxCodeDouane.Name = "schemaTextBoxCodeDouane";
			this.schemaTextBoxCodeDouane.Size = new System.Drawing.Size(133, 20);
			this.schemaTextBoxCodeDouane.SupportTransparency = false;
			this.schemaTextBoxCodeDouane.TabIndex = 17;
			this.schemaTextBoxCodeDouane.TextInterieur = "";
			this.schemaTextBoxCodeDouane.TextChanged += new System.EventHandler(this.schemaTextBoxCodeDouane_TextChanged);
			// 
			// vLabel1
			// 
			this.vLabel1.AutoSize = true;
			this.vLabel1.BackColor = System.Drawing.SystemColors.Control;
			this.vLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabel1.Location = new System.Drawing.Point(6, 222);
			this.vLabel1.Name = "vLabel1";
			this.vLabel1.Size = new System.Drawing.Size(171, 13);
			this.vLabel1.TabIndex = 16;
			this.vLabel1.Text = "Code douane (HSCode) par défaut";
			// 
			// avRechercheEtiq
			// 
			this.avRechercheEtiq.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.avRechercheEtiq.BackColor = System.Drawing.SystemColors.Control;
			this.avRechercheEtiq.FormSize = new System.Drawing.Size(0, 0);
			this.avRechercheEtiq.IgnoreRef = "";
			this.avRechercheEtiq.Location = new System.Drawing.Point(101, 187);
			this.avRechercheEtiq.MaxLength = 0;
			this.avRechercheEtiq.Name = "avRechercheEtiq";
			this.avRechercheEtiq.Size = new System.Drawing.Size(348, 23);
			this.avRechercheEtiq.TabIndex = 15;
			this.avRechercheEtiq.TableToUse = AvTextBox.AvRechFile.table.Etiquette;
			// 
			// vLabelEtiq
			// 
			this.vLabelEtiq.AutoSize = true;
			this.vLabelEtiq.BackColor = System.Drawing.SystemColors.Control;
			this.vLabelEtiq.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabelEtiq.Location = new System.Drawing.Point(6, 191);
			this.vLabelEtiq.Name = "vLabelEtiq";
			this.vLabelEtiq.Size = new System.Drawing.Size(49, 13);
			this.vLabelEtiq.TabIndex = 14;
			this.vLabelEtiq.Text = "&Etiquette";
			// 
			// avRechercheSaison
			// 
			this.avRechercheSaison.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.avRechercheSaison.BackColor = System.Drawing.SystemColors.Control;
			this.avRechercheSaison.FormSize = new System.Drawing.Size(0, 0);
			this.avRechercheSaison.IgnoreRef = "";
			this.avRechercheSaison.Location = new System.Drawing.Point(101, 157);
			this.avRechercheSaison.MaxLength = 0;
			this.avRechercheSaison.Name = "avRechercheSaison";
			this.avRechercheSaison.Size = new System.Drawing.Size(348, 23);
			this.avRechercheSaison.TabIndex = 13;
			this.avRechercheSaison.TableToUse = AvTextBox.AvRechFile.table.Saison;
			// 
			// vLabelSaison
			// 
			this.vLabelSaison.AutoSize = true;
			this.vLabelSaison.BackColor = System.Drawing.SystemColors.Control;
			this.vLabelSaison.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabelSaison.Location = new System.Drawing.Point(6, 161);
			this.vLabelSaison.Name = "vLabelSaison";
			this.vLabelSaison.Size = new System.Drawing.Size(39, 13);
			this.vLabelSaison.TabIndex = 12;
			this.vLabelSaison.Text = "Sa&ison";
			// 
			// vLabelTaxe
			// 
			this.vLabelTaxe.AutoSize = true;
			this.vLabelTaxe.BackColor = System.Drawing.SystemColors.Control;
			this.vLabelTaxe.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabelTaxe.Location = new System.Drawing.Point(6, 131);
			this.vLabelTaxe.Name = "vLabelTaxe";
			this.vLabelTaxe.Size = new System.Drawing.Size(31, 13);
			this.vLabelTaxe.TabIndex = 10;
			this.vLabelTaxe.Text = "&Taxe";
			// 
			// avRechercheTVA
			// 
			this.avRechercheTVA.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.avRechercheTVA.BackColor = System.Drawing.SystemColors.Control;
			this.avRechercheTVA.FormSize = new System.Drawing.Size(0, 0);
			this.avRechercheTVA.IgnoreRef = "";
			this.avRechercheTVA.Location = new System.Drawing.Point(101, 127);
			this.avRechercheTVA.MaxLength = 0;
			this.avRechercheTVA.Name = "avRechercheTVA";
			this.avRechercheTVA.Size = new System.Drawing.Size(348, 23);
			this.avRechercheTVA.TabIndex = 11;
			this.avRechercheTVA.TableToUse = AvTextBox.AvRechFile.table.TypeTaxe;
			// 
			// vLabelGT
			// 
			this.vLabelGT.AutoSize = true;
			this.vLabelGT.BackColor = System.Drawing.SystemColors.Control;
			this.vLabelGT.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabelGT.Location = new System.Drawing.Point(6, 101);
			this.vLabelGT.Name = "vLabelGT";
			this.vLabelGT.Size = new System.Drawing.Size(74, 13);
			this.vLabelGT.TabIndex = 8;
			this.vLabelGT.Text = "&Grille de tailles";
			// 
			// avRechercheGT
			// 
			this.avRechercheGT.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.avRechercheGT.BackColor = System.Drawing.SystemColors.Control;
			this.avRechercheGT.FormSize = new System.Drawing.Size(0, 0);
			this.avRechercheGT.IgnoreRef = "";
			this.avRechercheGT.Location = new System.Drawing.Point(101, 97);
			this.avRechercheGT.MaxLength = 0;
			this.avRechercheGT.Name = "avRechercheGT";
			this.avRechercheGT.Size = new System.Drawing.Size(348, 23);
			this.avRechercheGT.TabIndex = 9;
			this.avRechercheGT.TableToUse = AvTextBox.AvRechFile.table.Grille_Taille_Parametre;
			// 
			// vLabelCRFS
			// 
			this.vLabelCRFS.AutoSize = true;
			this.vLabelCRFS.BackColor = System.Drawing.SystemColors.Control;
			this.vLabelCRFS.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabelCRFS.Location = new System.Drawing.Point(246, 22);
			this.vLabelCRFS.Name = "vLabelCRFS";
			this.vLabelCRFS.Size = new System.Drawing.Size(10, 13);
			this.vLabelCRFS.TabIndex = 3;
			this.vLabelCRFS.Text = "-";
			// 
			// vLabelLibelleSF
			// 
			this.vLabelLibelleSF.AutoSize = true;
			this.vLabelLibelleSF.BackColor = System.Drawing.SystemColors.Control;
			this.vLabelLibelleSF.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabelLibelleSF.Location = new System.Drawing.Point(6, 48);
			this.vLabelLibelleSF.Name = "vLabelLibelleSF";
			this.vLabelLibelleSF.Size = new System.Drawing.Size(37, 13);
			this.vLabelLibelleSF.TabIndex = 4;
			this.vLabelLibelleSF.Text = "&Libellé";
			// 
			// vTextBoxClassification
			// 
			this.vTextBoxClassification.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.vTextBoxClassification.Champs = "libelle";
			this.vTextBoxClassification.FileSchema = this.TableSchema;
			this.vTextBoxClassification.ForceColor = false;
			this.vTextBoxClassification.Location = new System.Drawing.Point(101, 45);
			this.vTextBoxClassification.Name = "vTextBoxClassification";
			this.vTextBoxClassification.Size = new System.Drawing.Size(349, 20);
			this.vTextBoxClassification.SupportTransparency = false;
			this.vTextBoxClassification.TabIndex = 5;
			this.vTextBoxClassification.TextInterieur = "";
			this.vTextBoxClassification.TextChanged += new System.EventHandler(this.vTextBoxClassification_TextChanged);
			// 
			// vLabelCodeRFS
			// 
			this.vLabelCodeRFS.AutoSize = true;
			this.vLabelCodeRFS.BackColor = System.Drawing.SystemColors.Control;
			this.vLabelCodeRFS.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabelCodeRFS.Location = new System.Drawing.Point(169, 22);
			this.vLabelCodeRFS.Name = "vLabelCodeRFS";
			this.vLabelCodeRFS.Size = new System.Drawing.Size(72, 13);
			this.vLabelCodeRFS.TabIndex = 2;
			this.vLabelCodeRFS.Text = "Code complet";
			this.vToolTip.SetToolTip(this.vLabelCodeRFS, "Code complet de référence");
			// 
			// vLabelCodeSF
			// 
			this.vLabelCodeSF.AutoSize = true;
			this.vLabelCodeSF.BackColor = System.Drawing.SystemColors.Control;
			this.vLabelCodeSF.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabelCodeSF.Location = new System.Drawing.Point(6, 22);
			this.vLabelCodeSF.Name = "vLabelCodeSF";
			this.vLabelCodeSF.Size = new System.Drawing.Size(32, 13);
			this.vLabelCodeSF.TabIndex = 0;
			this.vLabelCodeSF.Text = "C&ode";
			// 
			// vTextBoxCodeSF
			// 
			this.vTextBoxCodeSF.Affichage = LienSGBDM.UIs.SchemaTextBox.TAffichage.Vide;
			this.vTextBoxCodeSF.Champs = "code";
			this.vTextBoxCodeSF.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.vTextBoxCodeSF.FileSchema = this.TableSchema;
			this.vTextBoxCodeSF.ForceColor = false;
			this.vTextBoxCodeSF.Location = new System.Drawing.Point(101, 19);
			this.vTextBoxCodeSF.Name = "vTextBoxCodeSF";
			this.vTextBoxCodeSF.Size = new System.Drawing.Size(62, 20);
			this.vTextBoxCodeSF.SupportTransparency = false;
			this.vTextBoxCodeSF.TabIndex = 1;
			this.vTextBoxCodeSF.TextInterieur = "";
			this.vTextBoxCodeSF.TextChanged += new System.EventHandler(this.vTextBoxCodeSF_TextChanged);
			// 
			// propertyGrid1
			// 
			this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertyGrid1.Location = new System.Drawing.Point(0, 25);
			this.propertyGrid1.Name = "propertyGrid1";
			this.propertyGrid1.Size = new System.Drawing.Size(451, 294);
			this.propertyGrid1.TabIndex = 17;
			this.propertyGrid1.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGrid1_PropertyValueChanged);
			// 
			// vContainer
			// 
			this.vContainer.Controls.Add(this.tabPage1);
			this.vContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.vContainer.Location = new System.Drawing.Point(0, 0);
			this.vContainer.Name = "vContainer";
			this.vContainer.SelectedIndex = 0;
			this.vContainer.Size = new System.Drawing.Size(478, 713);
			this.vContainer.TabIndex = 0;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.vTabControl1);
			this.tabPage1.Controls.Add(this.vGroupMain);
			this.tabPage1.Controls.Add(this.vGroupBoxSF);
			this.tabPage1.Location = new System.Drawing.Point(4, 23);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(470, 686);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "Informations générales";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// vTabControl1
			// 
			this.vTabControl1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.vTabControl1.Controls.Add(this.vTabPage1);
			this.vTabControl1.Controls.Add(this.vTabPage2);
			this.vTabControl1.Location = new System.Drawing.Point(5, 341);
			this.vTabControl1.Margin = new System.Windows.Forms.Padding(2);
			this.vTabControl1.Name = "vTabControl1";
			this.vTabControl1.SelectedIndex = 0;
			this.vTabControl1.Size = new System.Drawing.Size(459, 345);
			this.vTabControl1.TabIndex = 5;
			// 
			// vTabPage1
			// 
			this.vTabPage1.Controls.Add(this.vGroupBoxSI);
			this.vTabPage1.Controls.Add(this.avRechFileSite);
			this.vTabPage1.Location = new System.Drawing.Point(4, 22);
			this.vTabPage1.Margin = new System.Windows.Forms.Padding(2);
			this.vTabPage1.Name = "vTabPage1";
			this.vTabPage1.Size = new System.Drawing.Size(451, 319);
			this.vTabPage1.TabIndex = 0;
			this.vTabPage1.Text = "Vous souhaitez modifier les informations du site internet suivant :";
			// 
			// vGroupBoxSI
			// 
			this.vGroupBoxSI.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.vGroupBoxSI.BackColor = System.Drawing.SystemColors.Control;
			this.vGroupBoxSI.Controls.Add(this.vSplitContainer1);
			this.vGroupBoxSI.Location = new System.Drawing.Point(3, 28);
			this.vGroupBoxSI.Name = "vGroupBoxSI";
			this.vGroupBoxSI.Size = new System.Drawing.Size(447, 294);
			this.vGroupBoxSI.TabIndex = 4;
			this.vGroupBoxSI.TabStop = false;
			this.vGroupBoxSI.Text = "Informations catalogue";
			// 
			// vSplitContainer1
			// 
			this.vSplitContainer1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.vSplitContainer1.Location = new System.Drawing.Point(6, 19);
			this.vSplitContainer1.Name = "vSplitContainer1";
			// 
			// vSplitContainer1.Panel1
			// 
			this.vSplitContainer1.Panel1.BackColor = System.Drawing.SystemColors.Control;
			this.vSplitContainer1.Panel1.Controls.Add(this.diaporama);
			// 
			// vSplitContainer1.Panel2
			// 
			this.vSplitContainer1.Panel2.BackColor = System.Drawing.SystemColors.Control;
			this.vSplitContainer1.Panel2.Controls.Add(this.vNumOrdre);
			this.vSplitContainer1.Panel2.Controls.Add(this.vExplainations3);
			this.vSplitContainer1.Panel2.Controls.Add(this.vTextBox1);
			this.vSplitContainer1.Panel2.Controls.Add(this.vLabel2);
			this.vSplitContainer1.Panel2.Controls.Add(this.vLabel3);
			this.vSplitContainer1.Panel2.Controls.Add(this.vTextBoxDescription);
			this.vSplitContainer1.Panel2.Controls.Add(this.vLabel4);
			this.vSplitContainer1.Panel2.Controls.Add(this.schemaTextBoxLibelle);
			this.vSplitContainer1.Panel2.Controls.Add(this.vExplainations2);
			this.vSplitContainer1.Size = new System.Drawing.Size(435, 270);
			this.vSplitContainer1.SplitterDistance = 144;
			this.vSplitContainer1.TabIndex = 0;
			this.vSplitContainer1.TabStop = false;
			// 
			// diaporama
			// 
			this.diaporama.AllowDrop = true;
			this.diaporama.BackColor = System.Drawing.SystemColors.Window;
			this.diaporama.Dock = System.Windows.Forms.DockStyle.Fill;
			this.diaporama.Location = new System.Drawing.Point(0, 0);
			this.diaporama.Modifiable = SqlPhotosCollection.DiaporamaModifiableState.Modifiable;
			this.diaporama.Name = "diaporama";
			this.diaporama.PhotosSizeMax = 0;
			this.diaporama.RepPriorities = RepCommon.Constantes.RepPriorities.Secondaire;
			this.diaporama.Size = new System.Drawing.Size(144, 270);
			this.diaporama.SlideTime = 2000;
			this.diaporama.TabIndex = 0;
			this.diaporama.TitleDiaporamaByDefault = "Diaporama";
			this.diaporama.DiaporamaBinded += new SqlPhotosCollection.StdDiaporamaEvent(this.diaporama_DiaporamaBinded);
			// 
			// vNumOrdre
			// 
			this.vNumOrdre.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.vNumOrdre.BackColor = System.Drawing.SystemColors.Window;
			this.vNumOrdre.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vNumOrdre.Location = new System.Drawing.Point(233, 47);
			this.vNumOrdre.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
			this.vNumOrdre.Minimum = new decimal(new int[] {
            100000,
            0,
            0,
            -2147483648});
			this.vNumOrdre.Name = "vNumOrdre";
			this.vNumOrdre.Size = new System.Drawing.Size(46, 21);
			this.vNumOrdre.TabIndex = 4;
			this.vNumOrdre.DataChanged += new System.EventHandler(this.vNumOrdre_ValueChanged);
			// 
			// vExplainations3
			// 
			this.vExplainations3.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.vExplainations3.AutoSize = true;
			this.vExplainations3.BackColor = System.Drawing.SystemColors.Control;
			this.vExplainations3.ColorFix = true;
			this.vExplainations3.ForeColor = System.Drawing.SystemColors.Highlight;
			this.vExplainations3.Image = null;
			this.vExplainations3.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
			this.vExplainations3.Location = new System.Drawing.Point(230, 24);
			this.vExplainations3.Name = "vExplainations3";
			this.vExplainations3.Size = new System.Drawing.Size(33, 13);
			this.vExplainations3.TabIndex = 3;
			this.vExplainations3.Text = "Ordre";
			this.vExplainations3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// vTextBox1
			// 
			this.vTextBox1.AcceptsReturn = true;
			this.vTextBox1.AcceptsTab = true;
			this.vTextBox1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.vTextBox1.ForceColor = false;
			this.vTextBox1.Location = new System.Drawing.Point(1, 89);
			this.vTextBox1.Name = "vTextBox1";
			this.vTextBox1.Size = new System.Drawing.Size(279, 20);
			this.vTextBox1.SupportTransparency = false;
			this.vTextBox1.TabIndex = 6;
			this.vTextBox1.TextInterieur = "";
			this.vTextBox1.DataChanged += new System.EventHandler(this.vTextBox1_TextChanged);
			// 
			// vLabel2
			// 
			this.vLabel2.AutoSize = true;
			this.vLabel2.BackColor = System.Drawing.SystemColors.Control;
			this.vLabel2.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabel2.Location = new System.Drawing.Point(-1, 73);
			this.vLabel2.Name = "vLabel2";
			this.vLabel2.Size = new System.Drawing.Size(136, 13);
			this.vLabel2.TabIndex = 5;
			this.vLabel2.Text = "&Résumé (indexation/SEO) :";
			// 
			// vLabel3
			// 
			this.vLabel3.AutoSize = true;
			this.vLabel3.BackColor = System.Drawing.SystemColors.Control;
			this.vLabel3.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabel3.Location = new System.Drawing.Point(-1, 1);
			this.vLabel3.Name = "vLabel3";
			this.vLabel3.Size = new System.Drawing.Size(43, 13);
			this.vLabel3.TabIndex = 0;
			this.vLabel3.Text = "&Libellé :";
			// 
			// vTextBoxDescription
			// 
			this.vTextBoxDescription.AcceptsReturn = true;
			this.vTextBoxDescription.AcceptsTab = true;
			this.vTextBoxDescription.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.vTextBoxDescription.ForceColor = false;
			this.vTextBoxDescription.Location = new System.Drawing.Point(2, 128);
			this.vTextBoxDescription.Multiline = true;
			this.vTextBoxDescription.Name = "vTextBoxDescription";
			this.vTextBoxDescription.Size = new System.Drawing.Size(279, 140);
			this.vTextBoxDescription.SupportTransparency = false;
			this.vTextBoxDescription.TabIndex = 8;
			this.vTextBoxDescription.TextInterieur = "";
			this.vTextBoxDescription.DataChanged += new System.EventHandler(this.vTextBoxDescription_TextChanged);
			// 
			// vLabel4
			// 
			this.vLabel4.AutoSize = true;
			this.vLabel4.BackColor = System.Drawing.SystemColors.Control;
			this.vLabel4.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabel4.Location = new System.Drawing.Point(-1, 112);
			this.vLabel4.Name = "vLabel4";
			this.vLabel4.Size = new System.Drawing.Size(69, 13);
			this.vLabel4.TabIndex = 7;
			this.vLabel4.Text = "&Description : ";
			// 
			// schemaTextBoxLibelle
			// 
			this.schemaTextBoxLibelle.Affichage = LienSGBDM.UIs.SchemaTextBox.TAffichage.Tout;
			this.schemaTextBoxLibelle.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.schemaTextBoxLibelle.Champs = "libelle";
			this.schemaTextBoxLibelle.ForceColor = false;
			this.schemaTextBoxLibelle.Location = new System.Drawing.Point(2, 50);
			this.schemaTextBoxLibelle.Name = "schemaTextBoxLibelle";
			this.schemaTextBoxLibelle.Size = new System.Drawing.Size(225, 20);
			this.schemaTextBoxLibelle.SupportTransparency = false;
			this.schemaTextBoxLibelle.TabIndex = 2;
			this.schemaTextBoxLibelle.TextInterieur = "";
			this.schemaTextBoxLibelle.DataChanged += new System.EventHandler(this.schemaTextBoxLibelle_TextChanged);
			// 
			// vExplainations2
			// 
			this.vExplainations2.BackColor = System.Drawing.SystemColors.Control;
			this.vExplainations2.ColorFix = true;
			this.vExplainations2.ForeColor = System.Drawing.SystemColors.Highlight;
			this.vExplainations2.Image = null;
			this.vExplainations2.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
			this.vExplainations2.Location = new System.Drawing.Point(3, 14);
			this.vExplainations2.Name = "vExplainations2";
			this.vExplainations2.Size = new System.Drawing.Size(207, 33);
			this.vExplainations2.TabIndex = 1;
			this.vExplainations2.Text = "Ne pas renseigner pour réutiliser celui de la famille";
			this.vExplainations2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// avRechFileSite
			// 
			this.avRechFileSite.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.avRechFileSite.BackColor = System.Drawing.SystemColors.Control;
			this.avRechFileSite.FormSize = new System.Drawing.Size(0, 0);
			this.avRechFileSite.IgnoreRef = "";
			this.avRechFileSite.Location = new System.Drawing.Point(3, 3);
			this.avRechFileSite.MaxLength = 0;
			this.avRechFileSite.Name = "avRechFileSite";
			this.avRechFileSite.Size = new System.Drawing.Size(447, 23);
			this.avRechFileSite.TabIndex = 3;
			this.avRechFileSite.TableToUse = AvTextBox.AvRechFile.table.Website;
			this.avRechFileSite.AvValidated += new System.EventHandler(this.avRechFileSite_AvValidated);
			// 
			// vTabPage2
			// 
			this.vTabPage2.Controls.Add(this.propertyGrid1);
			this.vTabPage2.Controls.Add(this.toolStripOptions);
			this.vTabPage2.Location = new System.Drawing.Point(4, 22);
			this.vTabPage2.Margin = new System.Windows.Forms.Padding(2);
			this.vTabPage2.Name = "vTabPage2";
			this.vTabPage2.Size = new System.Drawing.Size(451, 319);
			this.vTabPage2.TabIndex = 1;
			this.vTabPage2.Text = "Options d\'affichage";
			// 
			// toolStripOptions
			// 
			this.toolStripOptions.Location = new System.Drawing.Point(0, 0);
			this.toolStripOptions.Name = "toolStripOptions";
			this.toolStripOptions.Size = new System.Drawing.Size(451, 25);
			this.toolStripOptions.TabIndex = 0;
			// 
			// ParamRFSRFSModif
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.vContainer);
			this.Margin = new System.Windows.Forms.Padding(4);
			this.MinimumSize = new System.Drawing.Size(304, 674);
			this.Name = "ParamRFSRFSModif";
			this.ParentResizable = true;
			this.Size = new System.Drawing.Size(478, 713);
			this.Load += new System.EventHandler(this.ParamRFSRFSModif_Load);
			this.vGroupMain.ResumeLayout(false);
			this.vGroupMain.PerformLayout();
			this.vGroupBoxSF.ResumeLayout(false);
			this.vGroupBoxSF.PerformLayout();
			this.vContainer.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.vTabControl1.ResumeLayout(false);
			this.vTabPage1.ResumeLayout(false);
			this.vGroupBoxSI.ResumeLayout(false);
			this.vSplitContainer1.Panel1.ResumeLayout(false);
			this.vSplitContainer1.Panel2.ResumeLayout(false);
			this.vSplitContainer1.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.vSplitContainer1)).EndInit();
			this.vSplitContainer1.ResumeLayout(false);
			this.vTabPage2.ResumeLayout(false);
			this.vTabPage2.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		#region Méthodes privées

		/// <summary>
		/// Affecte le label du code SF.
		/// </summary>
		private void vTextBoxCodeSF_TextChanged(object sender, EventArgs e)
		{
			string code = vTextBoxCodeSF.Text;
			// The full reference code is derived from the object after the new code is set, so the
			// label always shows the object's result, upper-cased.
			_MetierClassification.SetClassificationCode(code);
			vLabelCRFS.Text = _MetierClassification.GetClassificationCodeRef().ToUpper();
		}

		#endregion

		#region Méthodes surchargées

		protected override string GetSQLTableName()
		{
			return "classification";
		}

		#endregion

		#region Méthodes masquées

		/// <summary>
		/// Construit un métier, et affiche la vue associée.
		/// </summary>
		protected override void OnOpeningCreation()
		{
			MetierClassification metier= null;
			// SGBDM.Action runs the first callback with a database context and then runs the
			// second for the UI; the local metier carries the result from the first to the second.
			SGBDM.Action(FindForm(),
			contexte => 
			{
				metier=  MetierClassification.CreateClassification(contexte,No_ClassificationLien);
			}, 
			traitement => 
			{ 
				// The field must be set before the base call and RefreshDonnee, which both read
				// _MetierClassification.
				_MetierClassification = metier;
				BaseOnOpeningCreation(); 
				avRechFilePlus1.NextGenChoix = _MetierClassification.GetClassificationNoClassificationLien();
				SiteDefault();			
				RefreshDonnee();
				// Prefills the lookups with the values kept from the last successful creation;
				// they stay null on the first creation.
				avRechercheEtiq.NextGenChoix = _No_Etiquette;
				avRechercheGT.NextGenChoix = _No_Grille_Taille;
				avRechercheSaison.NextGenChoix = _No_Saison;
				avRechercheTVA.NextGenChoix = _No_Taxe;
				// New classifications start as usable; this raises vCheckUse_CheckedChanged, which
				// copies true into the object.
				vCheckUse.Checked = true;
			});
		}

		private void BaseOnOpeningCreation()
		{
			// Lets the UI callback in OnOpeningCreation reach the inherited OnOpeningCreation
			// after the business object exists.
			base.OnOpeningCreation();
		}

		/// <summary>
		/// Affiche les informations du métier récupéré dans l'interface.
		/// </summary>
		/// <param name="LoadedData">Métier récupéré.</param>
		protected override void DataLoaded(object LoadedData)
		{
			// Reads from _MetierClassification, set by ModificationMetier, rather than from
			// LoadedData.
			avRechercheGT.NextGenChoix = _MetierClassification.GetClassificationNoGrilleTaille();
			avRechercheTVA.NextGenChoix = _MetierClassification.GetClassificationNoGroupeTaxe();
			avRechercheEtiq.NextGenChoix = _MetierClassification.GetClassificationNoEtiquette();
			vLabelCRFS.Text = _MetierClassification.GetClassificationCodeRef().ToUpper();
			vTextBoxCodeSF.Text = _MetierClassification.GetClassificationCode().ToUpper();
			vTextBoxClassification.Text = _MetierClassification.GetClassificationLibelle();
			avRechercheSaison.NextGenChoix = _MetierClassification.GetClassificationNoSaison();
			avRechFilePlus1.NextGenChoix = _MetierClassification.GetClassificationNoClassificationLien();
			slibelleCourts.Text = _MetierClassification.LibelleCourt;
			vCheckUse.Checked = _MetierClassification.Use;
			
			schemaTextBoxCodeDouane.Text = _MetierClassification.GetClassificationHSCode();
			// The terminal flag cannot be changed while updating an existing classification.
			vTerminal.Enabled = false;
			if (_MetierClassification.GetClassificationNoClassificationLien().HasValue)
			{
				// Checking the box raises vCheckFamille_CheckedChanged, which writes the parent id
				// just set on avRechFilePlus1 back into the object.
				vCheckFamille.Checked = true;
			}
			// When a default website is configured, its catalogue record is selected so the
			// catalogue tab opens filled.
			if (Parametre.CurrentUser.Params.LocalComportement.NoWebsiteDefaut != "")
			{
				avRechFileSite.Choix = Parametre.CurrentUser.Params.LocalComportement.NoWebsiteDefaut;
				if (_MetierClassification != null) {
					_SiClassification = _MetierClassification.AddSiClassification(avRechFileSite.NextGenChoix);
				}
			}
			LoadOptionsInPropertyGrid();
			SiteDefault();
			RefreshUI();
			// Runs last so the terminal flag and the enabled state of the four lookups reflect the
			// object after every change above.
			RefreshDonnee();
		}

		/// <summary>
		/// Charge les informations liées au champs de modification
		/// </summary>
		protected override CMetier ModificationMetier(SQLDirectReader LoadingTraitment)
		{
			// The record key comes from _Reference, converted to long; the result is kept in the
			// field for DataLoaded and the handlers.
			_MetierClassification = MetierClassification.LoadClassification(new ContexteFrontEnd(LoadingTraitment), Convert.ToInt64(_Reference));
			return _MetierClassification;
		}

		/// <summary>
		/// Crée un métier pour la réinitialisation.
		/// </summary>
		protected override CMetier CreationMetier()
		{
			// Reuses the current object if there is one; otherwise it returns the object built by
			// PourDelete.
			if (_MetierClassification == null)
			{
				_MetierClassification = MetierClassification.PourDelete();
			}
			return _MetierClassification;
		}

		/// <summary>
		/// Modifie le métier avec le contenu des champs de l'interface.
		/// </summary>
		protected override void PrepareData()
		{
			// The base step runs first; the lookups are then copied, since they are written to the
			// object only here and not on every change.
			base.PrepareData();
			_MetierClassification.SetClassificationHSCode(schemaTextBoxCodeDouane.Text);
			_MetierClassification.SetClassificationNoGroupeTaxe(avRechercheTVA.NextGenChoix);
			_MetierClassification.SetClassificationNoSaison(avRechercheSaison.NextGenChoix);
			_MetierClassification.SetClassificationNoEtiquette(avRechercheEtiq.NextGenChoix);
			_MetierClassification.SetClassificationNoGrilleTaille(avRechercheGT.NextGenChoix);
			// Option values are escaped on a copy before it is handed to the business object, so
			// the saved options are the escaped ones and the grid keeps the values as entered.
			PrepareOptionsForSave();
			_MetierClassification.Options = _OptionsForSave;
			_MetierClassification.LibelleCourt = slibelleCourts.Text;
		}
		
		private void PrepareOptionsForSave()
		{
			// The JSON round trip builds separate option objects to escape. If deserialization
			// returns null, the fallback escapes the grid's own dictionary instead.
			_OptionsForSave = DeserializeOptions(SerializeOptionsToJson(), false) ?? GetOptionsDictionary();
			foreach (MetierClassification.OptionClassification option in _OptionsForSave.Values)
			{
				OptionClassificationDisplayAdapter.EscapeValueOptions(option);
			}
		}

		/// <summary>
		/// Vérifie la validité du métier.
		/// </summary>
		/// <returns>La validité</returns>
		protected override bool CheckData()
		{
			// The callback maps each error code to the control to highlight; codes 3 to 6 let the
			// matching lookup run its own existence check, and code 11 or any unknown code
			// highlights the label field.
			bool flag = _MetierClassification.CheckData(new ContexteFrontEnd(new ProgressTraitment()), delegate(object sender, CMetier.CheckDataEventArgs e)
			{
				switch (e.Erreur)
				{
				case 1:
					new VCtrlHotSpot(vTextBoxClassification, 150994945);
					break;
				case 2:
					new VCtrlHotSpot(vTextBoxCodeSF, 150994945);
					break;
				case 3:
					avRechercheGT.CheckMustExist();
					break;
				case 4:
					avRechercheEtiq.CheckMustExist();
					break;
				case 5:
					avRechercheSaison.CheckMustExist();
					break;
				case 6:
					avRechercheTVA.CheckMustExist();
					break;
				case 7:
					new VCtrlHotSpot(vTextBoxCodeSF, 150995099);
					break;
				case 8:
					new VCtrlHotSpot(avRechFilePlus1, 150995100);
					break;
				case 9:
					new VCtrlHotSpot(avRechFilePlus1, 150995101);
					break;
				case 10:
					new VCtrlHotSpot(avRechFilePlus1, 150995102);
					break;
				case 12:
					new VCtrlHotSpot(avRechFilePlus1, 150995103);
					break;
				case 13:
					new VCtrlHotSpot(avRechFilePlus1, 150995105);
					break;
				default:
					new VCtrlHotSpot(vTextBoxClassification, 150994945);
					break;
				}
			});
			// The lookups are remembered for the next creation only when this is a creation and
			// the check passed.
			if (base.IsInCreation && flag)
			{
				_No_Etiquette = avRechercheEtiq.NextGenChoix;
				_No_Grille_Taille = avRechercheGT.NextGenChoix;
				_No_Saison = avRechercheSaison.NextGenChoix;
				_No_Taxe = avRechercheTVA.NextGenChoix;
			}
			return flag;
		}

		/// <summary>
		/// Affiche un Titre.
		/// </summary>
		/// <returns>titre</returns>
		protected override string GetTitleOnCreate()
		{
			return LoadPack.Translate("Création d'une nouvelle classification");
		}

		/// <summary>
		/// Affiche un Titre.
		/// </summary>
		/// <returns>titre</returns>
		protected override string GetTitleOnUpdate()
		{
			return LoadPack.Translate("Mise à jour d'une classification");
		}

		#endregion

		#region Méthodes publiques
		#endregion

		#region Gestion des evenements

		private void vTextBoxClassification_TextChanged(object sender, EventArgs e)
		{
			string text = vTextBoxClassification.Text;
			// The label is written on every text change, so the object already holds it when the
			// record is saved.
			_MetierClassification.SetClassificationLibelle(text);
		}

		private void schemaTextBoxCodeDouane_TextChanged(object sender, EventArgs e)
		{
			_MetierClassification.SetClassificationHSCode(schemaTextBoxCodeDouane.Text);
		}

		private void vTerminal_CheckedChanged(object sender, EventArgs e)
		{
			// Writes the flag, then RefreshDonnee re-reads it to enable or disable the four
			// lookups that depend on it.
			_MetierClassification.SetClassificationTerminal(vTerminal.Checked);
			RefreshDonnee();
		}

		/// <summary>
		/// Permet d'actualiser plusieurs contrôles. Car ceux sont des contrôles imbriqués.
		/// </summary>
		private void RefreshDonnee()
		{
			// One value drives five controls: the terminal flag from the object sets vTerminal and
			// enables the label, size grid, season and tax lookups only for a terminal
			// classification. If vTerminal changes, vTerminal_CheckedChanged writes the same value
			// back and calls this again; the second pass changes nothing, which ends the loop.
			vTerminal.Checked = (avRechercheEtiq.Enabled = (avRechercheGT.Enabled = (avRechercheSaison.Enabled = (avRechercheTVA.Enabled = _MetierClassification.GetClassificationTerminal()))));
			// Group titles and the full code come from the object, so they follow changes to the
			// parent or to the code.
			vGroupMain.Text = _MetierClassification.GetNomClassificationParent();
			vGroupBoxSF.Text = _MetierClassification.GetNomClassification();
			vLabelCRFS.Text = _MetierClassification.GetClassificationCodeRef().ToUpper();
		}

		private void avRechFilePlus1_AvNonValidated(object sender, EventArgs e)
		{
			SGBDM.Action(FindForm(),contexte => 
			{
				// Clears the parent link in a database context, then refreshes the names, code and
				// terminal state.
				_MetierClassification.SetClassificationNoClassificationLien(contexte,null);

			}, traitement => 
			{
				RefreshDonnee();
			});

		}

		private void avRechFilePlus1_DataValidated(object sender, EventArgs e)
		{
			// The selection is captured before the action so the callback uses the value chosen at
			// validation time.
			long? ladata = avRechFilePlus1.NextGenChoix;

			SGBDM.Action(FindForm(), contexte =>
			{
				_MetierClassification.SetClassificationNoClassificationLien(contexte, ladata);
			}
			, traitement =>
			{
				vTerminal.Checked = (_MetierClassification.GetClassificationTerminal());
				// The terminal box stays editable only during creation and only when the object
				// does not report an absolute terminal state.
				vTerminal.Enabled = (!(_MetierClassification.IsTerminalAssolue()) && _MetierClassification.IsCreation());
				RefreshDonnee();
				// Sends Alt+O, the access key underlined in the Code label.
				SendKeys.Send("%o");
			});
		}

		public override void SetBrowseContext(object Data)
		{
			// Data must be null or a boxed long; any other boxed type makes this unboxing cast
			// throw.
			No_ClassificationLien = (long?)Data;
		}

		/// <summary>
		/// RAZ & Affecte les diférents champs en fonction sur les informations de la classification.
		/// </summary>
		private void RefreshUI()
		{
			if (_SiClassification == null)
			{
				// No website: the catalogue fields are cleared and the group is disabled. The
				// clears raise the change handlers, which do nothing while _SiClassification is
				// null.
				diaporama.NoDiaporama = 0L;
				schemaTextBoxLibelle.Text = "";
				vTextBoxDescription.Text = "";
				vGroupBoxSI.Enabled = false;
				vTextBox1.Text = "";
				vNumOrdre.ValueInt = 0;
			}
			else
			{
				vGroupBoxSI.Enabled = true;
				diaporama.NoDiaporama = _SiClassification.No_SequencePhoto;
				schemaTextBoxLibelle.Text = _SiClassification.Libelle;
				// Descriptions is loaded line by line, while vTextBoxDescription_TextChanged
				// writes the whole text back through Description.
				vTextBoxDescription.Lines = _SiClassification.Descriptions;
				vTextBox1.Text = _SiClassification.Summary;
				vNumOrdre.ValueInt = _SiClassification.Ordre;
			}
		}

		private void avRechFileSite_AvValidated(object sender, EventArgs e)
		{
			// Each website validation asks the object for that site's record and redisplays the
			// catalogue tab for it.
			if (_MetierClassification != null) {
				_SiClassification = _MetierClassification.AddSiClassification(avRechFileSite.NextGenChoix);
			}
			RefreshUI();
		}

		/// <summary>
		/// Charge les nouvelles informations de l'onglet "Infos Catalogue"
		/// </summary>
		private void avRechFileSite_ApresSelectionParBouton(object source, BrowseEventDataArgs e)
		{
			// Same steps as avRechFileSite_AvValidated, without the null check on
			// _MetierClassification.
			_SiClassification = _MetierClassification.AddSiClassification(avRechFileSite.NextGenChoix);
			RefreshUI();
		}

		/// <summary>
		/// Permet de stocker les infomations de l'onglet "Infos Catalogue"
		/// </summary>
		private void schemaTextBoxLibelle_TextChanged(object sender, EventArgs e)
		{
			// The null check matters because RefreshUI clears these fields when no website is
			// selected.
			if (_SiClassification != null)
			{
				_SiClassification.Libelle = schemaTextBoxLibelle.Text;
			}
		}

		/// <summary>
		/// Permet de stocker les infomations de l'onglet "Infos Catalogue"
		/// </summary>
		private void vTextBoxDescription_TextChanged(object sender, EventArgs e)
		{
			if (_SiClassification != null)
			{
				_SiClassification.Description = vTextBoxDescription.Text;
			}
		}

		/// <summary>
		/// Permet de stocker les infomations de l'onglet "Infos Catalogue"
		/// </summary>
		private void diaporama_DiaporamaBinded(Diaporama Source)
		{
			if (_SiClassification != null)
			{
				// Stores the photo sequence number the slideshow is bound to in the website
				// record.
				_SiClassification.No_SequencePhoto = diaporama.NoDiaporama;
			}
		}

		/// <summary>
		/// Permet de stocker les infomations de l'onglet "Infos Catalogue"
		/// </summary>
		private void vTextBox1_TextChanged(object sender, EventArgs e)
		{
			if (_SiClassification != null)
			{
				_SiClassification.Summary = vTextBox1.Text;
			}
		}

		/// <summary>
		/// Permet de stocker les infomations de l'onglet "Infos Catalogue"
		/// </summary>
		private void vNumOrdre_ValueChanged(object sender, EventArgs e)
		{
			if (_SiClassification != null)
			{
				// The order is stored as an integer from vNumOrdre, whose range is set in
				// InitializeComponent.
				_SiClassification.Ordre = vNumOrdre.ValueInt;
			}
		}

		/// <summary>
		/// Affecte le SIte par défaut s'il existe .
		/// </summary>
		private void SiteDefault()
		{
			// Only a non-empty configured default website is applied; RefreshUI runs in both cases
			// so the catalogue tab matches _SiClassification.
			if (Parametre.CurrentUser.Params.LocalComportement.NoWebsiteDefaut != "")
			{
				avRechFileSite.Choix = Parametre.CurrentUser.Params.LocalComportement.NoWebsiteDefaut;
				if (_MetierClassification != null) {
					_SiClassification = _MetierClassification.AddSiClassification(avRechFileSite.NextGenChoix);
				}
			}
			RefreshUI();
		}
		
		private void ParamRFSRFSModif_Load(object sender, EventArgs e)
		{
			// Sends Alt+O once the control has loaded, using the access key of the Code label.
			SendKeys.Send("%o");
		}

		private void vCheckFamille_CheckedChanged(object sender, EventArgs e)
		{
			// The parent lookup is editable only while the box is checked.
			avRechFilePlus1.Enabled = vCheckFamille.Checked;
			if (vCheckFamille.Checked)
			{
				// Applies whatever the lookup currently holds, which can be null, and then moves
				// focus to the lookup so a parent can be chosen.
				long? ladata = avRechFilePlus1.NextGenChoix;
				SGBDM.Action(FindForm(), (ContexteFrontEnd contexte) => { _MetierClassification.SetClassificationNoClassificationLien(contexte, ladata); }, (Traitment traitement) =>
					{
						vTerminal.Checked = (_MetierClassification.GetClassificationTerminal());
						vTerminal.Enabled = (!(_MetierClassification.IsTerminalAssolue()) && _MetierClassification.IsCreation());
						RefreshDonnee();
						avRechFilePlus1.Focus();
					}
				);
				// Stops here so the unchecked branch below does not also run.
				return;
			}
			// Unchecked: the parent link is cleared, the terminal state is recomputed and Alt+O is
			// sent.
			SGBDM.Action(FindForm(), (ContexteFrontEnd contexte) => { _MetierClassification.SetClassificationNoClassificationLien(contexte, null); }, (Traitment traitement) =>
				{
					vTerminal.Checked = (_MetierClassification.GetClassificationTerminal());
					vTerminal.Enabled = (!(_MetierClassification.IsTerminalAssolue()) && _MetierClassification.IsCreation());
					RefreshDonnee();
					SendKeys.Send("%o");
				}
			);
		}

		private void vCheckUse_CheckedChanged(object sender, EventArgs e)
		{
			// Copied immediately, so the usable flag needs no step in PrepareData.
			_MetierClassification.Use = vCheckUse.Checked;
		}

		private void InitializeOptionsEditor()
		{
			// The grid shows help text and keeps the adapter's property order because sorting and
			// the toolbar are off.
			propertyGrid1.HelpVisible = true;
			propertyGrid1.ToolbarVisible = false;
			propertyGrid1.PropertySort = PropertySort.NoSort;
			buttonAjouterOption = new ToolStripButton("Ajouter");
			buttonCopierOptionsJson = new ToolStripButton("Copier JSON");
			buttonCollerOptionsJson = new ToolStripButton("Coller JSON");
			toolStripOptions.Dock = DockStyle.Top;
			toolStripOptions.GripStyle = ToolStripGripStyle.Hidden;
			toolStripOptions.Items.Add(buttonAjouterOption);
			toolStripOptions.Items.Add(buttonCopierOptionsJson);
			toolStripOptions.Items.Add(buttonCollerOptionsJson);
			// The three buttons are created here rather than in InitializeComponent, and their
			// handlers are attached once.
			buttonAjouterOption.Click += buttonAjouterOption_Click;
			buttonCopierOptionsJson.Click += buttonCopierOptionsJson_Click;
			buttonCollerOptionsJson.Click += buttonCollerOptionsJson_Click;
		}

		private void LoadOptionsInPropertyGrid()
		{
			// A null option dictionary on the object is replaced by an empty one, so the grid
			// never gets a null source.
			Dictionary<string, MetierClassification.OptionClassification> dictionary = _MetierClassification.Options;
			if (dictionary == null)
			{
				dictionary = new Dictionary<string, MetierClassification.OptionClassification>();
			}
			// The adapter receives listKey as well as the dictionary, and the grid is refreshed to
			// show the new adapter.
			_OptionsGridAdapter = new OptionClassificationGridAdapter(dictionary, listKey);
			propertyGrid1.SelectedObject = _OptionsGridAdapter;
			propertyGrid1.Refresh();
		}

		private Dictionary<string, MetierClassification.OptionClassification> DeserializeOptions(string json, bool showError)
		{
			// Blank input gives an empty dictionary, not null; null is returned only when parsing
			// fails, so callers can tell failure from emptiness.
			if (string.IsNullOrWhiteSpace(json))
			{
				return new Dictionary<string, MetierClassification.OptionClassification>();
			}
			try
			{
				// A JSON null literal also gives an empty dictionary.
				return _OptionsSerializer.Deserialize<Dictionary<string, MetierClassification.OptionClassification>>(json) ?? new Dictionary<string, MetierClassification.OptionClassification>();
			}
			catch (Exception ex)
			{
				// The error box appears only for a paste; the silent path is used while saving.
				if (showError)
				{
					MessageBox.Show(FindForm(), "Le JSON des options est invalide.\r\n\r\n" + ex.Message, "Options d'affichage", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				return null;
			}
		}

		private Dictionary<string, MetierClassification.OptionClassification> GetOptionsDictionary()
		{
			// With no adapter yet, or an adapter without options, a new empty dictionary is
			// returned.
			if (_OptionsGridAdapter == null || _OptionsGridAdapter.Options == null)
			{
				return new Dictionary<string, MetierClassification.OptionClassification>();
			}
			return _OptionsGridAdapter.Options;
		}

		private string SerializeOptionsToJson()
		{
			Dictionary<string, MetierClassification.OptionClassification> options = GetOptionsDictionary();
			// An empty dictionary serializes as {}.
			return _OptionsSerializer.Serialize(options);
		}

		private void buttonCopierOptionsJson_Click(object sender, EventArgs e)
		{
			Clipboard.SetText(SerializeOptionsToJson());
		}

		private void buttonAjouterOption_Click(object sender, EventArgs e)
		{
			// A null from cancel and an empty key both end here without change.
			string text = PromptOptionKey();
			if (string.IsNullOrWhiteSpace(text))
			{
				return;
			}
			Dictionary<string, MetierClassification.OptionClassification> dictionary = GetOptionsDictionary();
			// Keys are unique; a duplicate shows a warning and leaves the options unchanged.
			if (dictionary.ContainsKey(text))
			{
				MessageBox.Show(FindForm(), "Cette clé existe déjà.", "Options d'affichage", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			dictionary.Add(text, CreateOptionClassification());
			// A new adapter is built so the grid lists the added entry.
			_OptionsGridAdapter = new OptionClassificationGridAdapter(dictionary, listKey);
			propertyGrid1.SelectedObject = _OptionsGridAdapter;
			propertyGrid1.Refresh();
		}

		private void buttonCollerOptionsJson_Click(object sender, EventArgs e)
		{
			string text = Clipboard.GetText();
			if (string.IsNullOrWhiteSpace(text))
			{
				return;
			}
			// Invalid JSON shows a warning and returns null, so the current options stay in the
			// grid; valid JSON replaces the whole set.
			Dictionary<string, MetierClassification.OptionClassification> dictionary = DeserializeOptions(text, showError: true);
			if (dictionary != null)
			{
				_OptionsGridAdapter = new OptionClassificationGridAdapter(dictionary, listKey);
				propertyGrid1.SelectedObject = _OptionsGridAdapter;
				propertyGrid1.Refresh();
			}
		}

		private void propertyGrid1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
			// Refreshes the whole grid after any edit so every displayed value is redrawn.
			propertyGrid1.Refresh();
		}

		private string PromptOptionKey()
		{
			using (Form form = new Form())
			{
				using (ComboBox comboBox = new ComboBox())
				{
					using (Button button = new Button())
					{
						using (Button button2 = new Button())
						{
							form.Text = "Ajouter une option";
							form.StartPosition = FormStartPosition.CenterParent;
							form.FormBorderStyle = FormBorderStyle.FixedDialog;
							form.MinimizeBox = false;
							form.MaximizeBox = false;
							form.ShowInTaskbar = false;
							form.ClientSize = new Size(420, 90);
							form.AcceptButton = button;
							form.CancelButton = button2;
							comboBox.Left = 12;
							comboBox.Top = 12;
							comboBox.Width = 396;
							comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
							comboBox.DisplayMember = "DisplayLabel";
							comboBox.ValueMember = "Key";
							// The combo is bound to a sorted copy of listKey, showing DisplayLabel
							// and returning Key as the value.
							comboBox.DataSource = listKey.OrderBy((InfoPropriete x) => x.DisplayLabel).ToList();
							if (comboBox.Items.Count > 0)
							{
								comboBox.SelectedIndex = 0;
							}
							button.Text = "OK";
							button.DialogResult = DialogResult.OK;
							button.Left = 252;
							button.Top = 48;
							button.Width = 75;
							button2.Text = "Annuler";
							button2.DialogResult = DialogResult.Cancel;
							button2.Left = 333;
							button2.Top = 48;
							button2.Width = 75;
							form.Controls.Add(comboBox);
							form.Controls.Add(button);
							form.Controls.Add(button2);
							// OK returns the selected key trimmed, or an empty string if nothing
							// is selected; cancel returns null. The using blocks dispose the form
							// and its controls after the dialog closes.
							return (form.ShowDialog(FindForm()) == DialogResult.OK) ? ((comboBox.SelectedValue as string) ?? string.Empty).Trim() : null;
						}
					}
				}
			}
		}

		private MetierClassification.OptionClassification CreateOptionClassification()
		{
			try
			{
				// Creates the option with its parameterless constructor, allowed to be non-public.
				return (MetierClassification.OptionClassification)Activator.CreateInstance(typeof(MetierClassification.OptionClassification), nonPublic: true);
			}
			catch
			{
				// If construction fails, an instance is made without running any constructor or
				// field initializer, so all its fields hold default values.
				return (MetierClassification.OptionClassification)FormatterServices.GetUninitializedObject(typeof(MetierClassification.OptionClassification));
			}
		}

		#endregion

	}

}
