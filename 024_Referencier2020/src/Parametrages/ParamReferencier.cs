/*
 * Edits one referencier record stored in the "param_referencier" table. A record is loaded, cloned
 * or created as a MetierReferencier, and its DonneeXml is turned into an OptionImp held in
 * _OptionImp. The fields and options of the import type picked in avTypeImport are shown in
 * vBChamps and vBOption. Edits in vBOption write straight into the InfoParam objects inside
 * _OptionImp, and PrepareData turns _OptionImp back into XML on save. _OptionImp is replaced when
 * a record loads or an XML file is imported, and is created empty by _CalculList when none exists
 * yet.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using RepCommon;
using RepMetier;
using TemplateObjet;
using MelnoBex;
using AvControl;
using AvForm;
using AvTextBox;
using Listes;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using Referencier2020.Objects;
using norteRo.Metier.Import;
using TemplateObjet.ParamsControl;
using ProcedureFormatage = RepCommon.ProcedureFormatage;
using TemplateRecord;
using logger;
using RepGestionBase;
using RepGestionSQL;
using LienSGBDM;
using LienSGBDM.UIs;
using LoadResources;

namespace Referencier2020.Parametrages
{
	public class ParamReferencier:TemplateRecord.RecordMetier
	{
		/// <summary>
		/// Holds the import options for every import type, looked up by TImp. It stays null until a
		/// record loads, a file is imported or _CalculList first runs.
		/// </summary>
		private OptionImp _OptionImp;
		/// <summary>
		/// The record being edited, set by ModificationMetier, CloneMetier or CreationMetier and
		/// read by PrepareData, CheckData and DataLoaded.
		/// </summary>
		private MetierReferencier _MetierReferencier;
        private IContainer components;
		private VLabel vLabel1;
		private VTabControl vTabControl1;
		private VTabPage vTabPage1;
		private AvComboBoxEnum avTypeImport;
		private VTabPage vTabPage2;
		private BInfoChamp vBChamps;
		private VSplitContainer vSplitContainer1;
		private VTabControl vTabControl2;
		private VTabPage vTabPage3;
		private BInfoParam vBOption;
		private VButton vImport;
		private BColumnHeader bChampName;
		private BColumnHeader bChampColonne;
		private BColumnHeader bChampDebut;
		private BColumnHeader bChampFin;
		private VLabel vLabel3;
		private AvRechFile avFournisseur;
		private VLabel vLabel2;
		private SchemaTextBox vTextLibelle;
		private VTabControl vTabControl3;
		private BColumnHeader bParamName;
		private VButton vFiltre;
		private OpenFileDialog openFileDialog1;
		private BColumnHeader bDonnee;
		private AvRechFile avRechReferencier;
		private VCheckBox vChekRefMapping;
		public ParamReferencier()
		{
			InitializeComponent();

            avTypeImport.IFilter(TImp.ESP_DropBox, TImp.FICHIER_TEXT, TImp.Max);
            // The Valeurs column text for each row comes from _PTransform.
            bDonnee.procStyle = _PTransform;
        }

        private void avTypeImport_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The combo can change before any options exist, for instance during
			// InitializeComponent, so the lists are rebuilt only once _OptionImp is set.
			if (_OptionImp != null)
			{
                _CalculList();
			}
		}

		private void _CalculList()
		{
			if (_OptionImp == null)
				_OptionImp = new OptionImp();
			// Uses the selected enum value as the key into OptionImp to get that type's fields and
			// parameters.
			InfoImportation _Opt = _OptionImp[(TImp) avTypeImport.SelectedItem];
			// Cancels pending edits and clears the selected column before the lists are swapped,
			// so an open edit is not applied to rows of the new import type.
			vBChamps.AnnuleSaisie();
			vBOption.AnnuleSaisie();
            vBChamps.ColSelect = -1;
            vBOption.ColSelect = -1;

            vBChamps.Liste = _Opt.InfoChamps;
			vBChamps.GeneListeNonThread();
			vBOption.Liste = _Opt.InfoParams;
			vBOption.GeneListeNonThread();
		}

        protected override string GetSQLTableName()
        {
            return "param_referencier";
        }

        protected override CMetier ModificationMetier(SQLDirectReader LoadingTraitment)
        {
            // The record key is converted to Int64, then the stored XML is loaded into _OptionImp.
            _MetierReferencier = MetierReferencier.LoadReferencier(new ContexteFrontEnd(LoadingTraitment), Convert.ToInt64(_Reference));
            _OptionImp = SerializableXml<OptionImp>.LoadFromXML(_MetierReferencier.DonneeXml);
            
            ((SBouton)vBOption.ControlSaisies[5]).No_Param_Referencier = _MetierReferencier.NoParamReferencier?.ToString();
            return _MetierReferencier;
        }

        protected override CMetier CloneMetier(SQLDirectReader LoadingTraitment)
        {
            _MetierReferencier = MetierReferencier.CloneReferencier(new ContexteFrontEnd(LoadingTraitment), Convert.ToInt64(_Reference));
            _OptionImp = SerializableXml<OptionImp>.LoadFromXML(_MetierReferencier.DonneeXml);

            ((SBouton)vBOption.ControlSaisies[5]).No_Param_Referencier = _MetierReferencier.NoParamReferencier?.ToString();
            return _MetierReferencier;
        }

        protected override CMetier CreationMetier()
        {
            // A new record has no XML, so _OptionImp is left for _CalculList to create empty at
            // Load.
            _MetierReferencier = new MetierReferencier();
            return _MetierReferencier;
        }

        protected override void PrepareData()
        {
            base.PrepareData();
            _MetierReferencier.Libelle = vTextLibelle.Text;
            _MetierReferencier.NoFournisseur = avFournisseur.NextGenChoix;
            // Saves the in-memory options, including vBOption edits and any imported file.
            _MetierReferencier.DonneeXml = _OptionImp.ToXml();

            // The mapping is kept only while the box is checked; unchecking it stores null.
            _MetierReferencier.NoMappageReferencier = vChekRefMapping.Checked ? avRechReferencier.NextGenChoix : null;
        }

        protected override string GetTitleOnCreate()
        {
            return LoadPack.Translate("Création d'un référencier");
        }

        protected override string GetTitleOnUpdate()
        {
            ParentForm.MaximizeBox = true;
            return LoadPack.Translate("Modification d'un référencier");
        }

        protected override bool CheckData()
        {
            // If mapping is checked but no referencier is chosen, the field is flagged and
            // business validation is skipped.
            if (vChekRefMapping.Checked)
            {
                if (avRechReferencier.NextGenChoix == null)
                {
                    avRechReferencier.CheckMustExist(true);
                    return false;
                }
            }

            // The callback turns error codes into UI marks: 1 flags the supplier field and 3
            // highlights the label box. Other codes mark nothing.
            return _MetierReferencier.CheckData(new ContexteFrontEnd(new ProgressTraitment(null, null, null)), delegate(object sender, CMetier.CheckDataEventArgs e)
             {
                 switch (e.Erreur)
                 {

                     case 1:
                         avFournisseur.CheckMustExist(true);
                         break;
                     case 3:
                         new VCtrlHotSpot(vTextLibelle, 150994945);
                         break;
                 }
             }
            );
        }
        protected override void DataLoaded(object LoadedData)
        {
            vTextLibelle.Text = _MetierReferencier.Libelle;
            avFournisseur.NextGenChoix = _MetierReferencier.NoFournisseur;
            // With no mapping, the checkbox keeps its state and the search box stays disabled.
            if (_MetierReferencier.NoMappageReferencier != null)
            {
                vChekRefMapping.Checked = true;
                avRechReferencier.NextGenChoix = _MetierReferencier.NoMappageReferencier;
            }
            // Rebuilds the lists from the options just read from DonneeXml.
            _CalculList();
			vTextLibelle.Select();
        }

        private void vImport_Click(object sender, EventArgs e)
		{
			openFileDialog1.InitialDirectory	= Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			// The file itself is read in openFileDialog1_FileOk.
			openFileDialog1.ShowDialog(this);
		}

		private void openFileDialog1_FileOk(object sender, CancelEventArgs e)
		{

			if (!e.Cancel)
			{
				// The reader is closed in finally even if deserializing fails. A successful import
				// replaces _OptionImp, dropping unsaved edits to the previous options.
				TextReader _TextReader	= new StreamReader(openFileDialog1.FileName);
				try
				{
					_OptionImp	= SerializableXml<OptionImp>.LoadFromXML(_TextReader);
					_CalculList();
				}
				finally
				{
					_TextReader.Close();
				}
			}
		}

		private void vBOption_ValideEdit(object sender, EventArgsEdit e)
		{
			// Each row's data[1].Donnees is an object array whose first element is the InfoParam
			// shown on that row.
			InfoParam _InfoParam = (InfoParam)((object[])vBOption.Items[e.Ligne].data[1].Donnees)[0];
			TagTParam.Return(_InfoParam.OptionImportion);
			BColumnHeader _Col = vBOption.Columns[e.Colonne];

			// When the editor holds an object array, the method returns without writing a value.
			if (vBOption.ControlSaisies[_Col.TypeSaisie].Donnee is object[])
			{
				_InfoParam = (InfoParam) ((object[])vBOption.ControlSaisies[_Col.TypeSaisie].Donnee)[0];
				return;
			}
			// Writes into the shared InfoParam, so the next PrepareData saves it.
			_InfoParam.Donnee = vBOption.ControlSaisies[_Col.TypeSaisie].Donnee;
		}

        private string _PTransform(IParamsValues UserParams, IDonneeTransform IDonneeTransform, object[] Reader)
        {
            InfoParam _InfoParam = (InfoParam)Reader[0];

            // The parameter type sets the display: SBB shows the stored string, and Numeric goes
            // through Int32, so a stored 12 shows "12". Enum-like types show their description,
            // and any other type shows an empty string.
            TypeParam _TyParams = TagTParam.Return(_InfoParam.OptionImportion);

            switch (_TyParams)
            {
                case TypeParam.SBB:
                    return (string)_InfoParam.Donnee;
                case TypeParam.Numeric:
                    return Convert.ToInt32(_InfoParam.Donnee).ToString();
                case TypeParam.SBB_Enum:
                case TypeParam.AlenaGroupe:
                case TypeParam.Boolean:
                case TypeParam.Departement:
                case TypeParam.Langue:
                case TypeParam.Pays:
                case TypeParam.RegleArrondis:
                    return EnumDescription.ReturnDescription(_InfoParam.Donnee);
                default:
                    return "";
            }
        }

        private void vBOption_CanEditLine(object sender, EventArgsEdit e)
        {
            // Runs before a cell is edited and picks the editor matching this row's parameter
            // type. One column can therefore use a different editor per row, and ValideEdit reads
            // back the same ControlSaisies index.
            TypeParam _TyParams = TagTParam.Return(((InfoParam)((object[])vBOption.Items[e.Ligne].data[1].Donnees)[0]).OptionImportion);

            vBOption.Columns[e.Colonne].TypeSaisie = vBOption.ReturnSaisisseur(_TyParams);
        }

        private void ParamReferencier_Load(object sender, EventArgs e)
        {
            // For a new record this creates the empty OptionImp that PrepareData later serializes.
            _CalculList();
        }

        private void vChekRefMapping_DataChanged(object sender, EventArgs e)
        {
            // The search box is usable only while the mapping is checked, matching the rule in
            // PrepareData and CheckData.
            avRechReferencier.Enabled = vChekRefMapping.Checked;
        }

        #region Code généré par le Concepteur de composants
        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
			this.vLabel1 = new MelnoBex.VLabel();
			this.vTabControl1 = new MelnoBex.VTabControl();
			this.vTabPage1 = new MelnoBex.VTabPage();
            this.avRechReferencier = new AvTextBox.AvRechFile();
            this.vChekRefMapping = new MelnoBex.VCheckBox();
			this.vImport = new MelnoBex.VButton();
			this.avFournisseur = new AvTextBox.AvRechFile();
			this.vLabel3 = new MelnoBex.VLabel();
			this.vTextLibelle = new LienSGBDM.UIs.SchemaTextBox();
			this.vLabel2 = new MelnoBex.VLabel();
			this.vSplitContainer1 = new MelnoBex.VSplitContainer();
			this.vTabControl3 = new MelnoBex.VTabControl();
			this.vTabPage3 = new MelnoBex.VTabPage();
			this.vBOption = new Referencier2020.Objects.BInfoParam();
			this.bParamName = new Listes.BColumnHeader();
			this.bDonnee = new Listes.BColumnHeader();
			this.vTabControl2 = new MelnoBex.VTabControl();
			this.vTabPage2 = new MelnoBex.VTabPage();
			this.vFiltre = new MelnoBex.VButton();
			this.vBChamps = new Referencier2020.Objects.BInfoChamp();
			this.bChampName = new Listes.BColumnHeader();
			this.bChampColonne = new Listes.BColumnHeader();
			this.bChampDebut = new Listes.BColumnHeader();
			this.bChampFin = new Listes.BColumnHeader();
			this.avTypeImport = new MelnoBex.AvComboBoxEnum();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.vTabControl1.SuspendLayout();
			this.vTabPage1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.vSplitContainer1)).BeginInit();
			this.vSplitContainer1.Panel1.SuspendLayout();
			this.vSplitContainer1.Panel2.SuspendLayout();
			this.vSplitContainer1.SuspendLayout();
			this.vTabControl3.SuspendLayout();
			this.vTabPage3.SuspendLayout();
			this.vTabControl2.SuspendLayout();
			this.vTabPage2.SuspendLayout();
			this.SuspendLayout();
			// 
			// vLabel1
			// 
			this.vLabel1.AutoSize = true;
			this.vLabel1.BackColor = System.Drawing.SystemColors.Control;
			this.vLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabel1.Location = new System.Drawing.Point(3, 38);
			this.vLabel1.Name = "vLabel1";
			this.vLabel1.Size = new System.Drawing.Size(93, 13);
			this.vLabel1.TabIndex = 4;
			this.vLabel1.Text = "Type d\'importation";
			// 
			// vTabControl1
			// 
			this.vTabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.vTabControl1.Controls.Add(this.vTabPage1);
			this.vTabControl1.Location = new System.Drawing.Point(0, 0);
			this.vTabControl1.Name = "vTabControl1";
			this.vTabControl1.SelectedIndex = 0;
			this.vTabControl1.Size = new System.Drawing.Size(775, 364);
			this.vTabControl1.TabIndex = 0;
			// 
			// vTabPage1
			// 
			this.vTabPage1.Controls.Add(this.avRechReferencier);
			this.vTabPage1.Controls.Add(this.vChekRefMapping);
			this.vTabPage1.Controls.Add(this.vImport);
			this.vTabPage1.Controls.Add(this.avFournisseur);
			this.vTabPage1.Controls.Add(this.vLabel3);
			this.vTabPage1.Controls.Add(this.vTextLibelle);
			this.vTabPage1.Controls.Add(this.vLabel2);
			this.vTabPage1.Controls.Add(this.vSplitContainer1);
			this.vTabPage1.Controls.Add(this.avTypeImport);
			this.vTabPage1.Controls.Add(this.vLabel1);
			this.vTabPage1.Location = new System.Drawing.Point(4, 22);
			this.vTabPage1.Name = "vTabPage1";
			this.vTabPage1.Size = new System.Drawing.Size(767, 338);
			this.vTabPage1.TabIndex = 0;
			this.vTabPage1.Text = "Paramètres";
			// 
			// avRechReferencier
			// 
			this.avRechReferencier.BackColor = System.Drawing.SystemColors.Control;
			this.avRechReferencier.Enabled = false;
			this.avRechReferencier.FormSize = new System.Drawing.Size(0, 0);
			this.avRechReferencier.IgnoreRef = "";
			this.avRechReferencier.Location = new System.Drawing.Point(479, 35);
			this.avRechReferencier.MaxLength = 32767;
			this.avRechReferencier.Name = "avRechReferencier";
			this.avRechReferencier.Size = new System.Drawing.Size(176, 20);
			this.avRechReferencier.TabIndex = 7;
			this.avRechReferencier.TableToUse = AvTextBox.AvRechFile.table.Param_Referencier;
			// 
			// vChekRefMapping
			// 
			this.vChekRefMapping.AutoSize = true;
			this.vChekRefMapping.ImageFromIconPack = null;
			this.vChekRefMapping.Location = new System.Drawing.Point(343, 38);
			this.vChekRefMapping.Name = "vChekRefMapping";
			this.vChekRefMapping.Size = new System.Drawing.Size(123, 17);
			this.vChekRefMapping.TabIndex = 6;
			this.vChekRefMapping.Text = "Référence mappage";
			this.vChekRefMapping.UseVisualStyleBackColor = false;
			this.vChekRefMapping.DataChanged += new System.EventHandler(this.vChekRefMapping_DataChanged);
			// 
			// vImport
			// 
			this.vImport.IconSize = 32;
			this.vImport.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.vImport.ImageFromIconPack = "import";
			this.vImport.Location = new System.Drawing.Point(663, 9);
			this.vImport.MultiLineLabel = true;
			this.vImport.Name = "vImport";
			this.vImport.Size = new System.Drawing.Size(100, 21);
			this.vImport.TabIndex = 8;
			this.vImport.Text = "&Importation";
			this.vToolTip.SetToolTip(this.vImport, "Importation des paramétres d\'un référencier fournisseur");
			this.vImport.UseVisualStyleBackColor = true;
			this.vImport.Click += new System.EventHandler(this.vImport_Click);
			// 
			// avFournisseur
			// 
			this.avFournisseur.BackColor = System.Drawing.SystemColors.Control;
			this.avFournisseur.FormSize = new System.Drawing.Size(0, 0);
			this.avFournisseur.IgnoreRef = "";
			this.avFournisseur.Location = new System.Drawing.Point(479, 9);
			this.avFournisseur.MaxLength = 32767;
			this.avFournisseur.Name = "avFournisseur";
			this.avFournisseur.Size = new System.Drawing.Size(176, 20);
			this.avFournisseur.TabIndex = 3;
			this.avFournisseur.TableToUse = AvTextBox.AvRechFile.table.Frn_Fournisseurs;
			// 
			// vLabel3
			// 
			this.vLabel3.AutoSize = true;
			this.vLabel3.BackColor = System.Drawing.SystemColors.Control;
			this.vLabel3.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabel3.Location = new System.Drawing.Point(340, 9);
			this.vLabel3.Name = "vLabel3";
			this.vLabel3.Size = new System.Drawing.Size(61, 13);
			this.vLabel3.TabIndex = 2;
			this.vLabel3.Text = "Fournisseur";
			// 
			// vTextLibelle
			// 
			this.vTextLibelle.Champs = "libelle";
			this.vTextLibelle.FileSchema = this.TableSchema;
			this.vTextLibelle.ForceColor = false;
			this.vTextLibelle.Location = new System.Drawing.Point(116, 9);
			this.vTextLibelle.Name = "vTextLibelle";
			this.vTextLibelle.Size = new System.Drawing.Size(197, 20);
			this.vTextLibelle.SupportTransparency = false;
			this.vTextLibelle.TabIndex = 1;
			this.vTextLibelle.TextInterieur = "";
			// 
			// vLabel2
			// 
			this.vLabel2.AutoSize = true;
			this.vLabel2.BackColor = System.Drawing.SystemColors.Control;
			this.vLabel2.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabel2.Location = new System.Drawing.Point(3, 12);
			this.vLabel2.Name = "vLabel2";
			this.vLabel2.Size = new System.Drawing.Size(37, 13);
			this.vLabel2.TabIndex = 0;
			this.vLabel2.Text = "Libellé";
			// 
			// vSplitContainer1
			// 
			this.vSplitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.vSplitContainer1.Location = new System.Drawing.Point(0, 62);
			this.vSplitContainer1.Name = "vSplitContainer1";
			// 
			// vSplitContainer1.Panel1
			// 
			this.vSplitContainer1.Panel1.BackColor = System.Drawing.SystemColors.Control;
			this.vSplitContainer1.Panel1.Controls.Add(this.vTabControl3);
			// 
			// vSplitContainer1.Panel2
			// 
			this.vSplitContainer1.Panel2.BackColor = System.Drawing.SystemColors.Control;
			this.vSplitContainer1.Panel2.Controls.Add(this.vTabControl2);
			this.vSplitContainer1.Size = new System.Drawing.Size(767, 276);
			this.vSplitContainer1.SplitterDistance = 361;
			this.vSplitContainer1.TabIndex = 6;
			this.vSplitContainer1.TabStop = false;
			// 
			// vTabControl3
			// 
			this.vTabControl3.Controls.Add(this.vTabPage3);
			this.vTabControl3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.vTabControl3.Location = new System.Drawing.Point(0, 0);
			this.vTabControl3.Name = "vTabControl3";
			this.vTabControl3.SelectedIndex = 0;
			this.vTabControl3.Size = new System.Drawing.Size(361, 276);
			this.vTabControl3.TabIndex = 0;
			// 
			// vTabPage3
			// 
			this.vTabPage3.Controls.Add(this.vBOption);
			this.vTabPage3.Location = new System.Drawing.Point(4, 22);
			this.vTabPage3.Name = "vTabPage3";
			this.vTabPage3.Size = new System.Drawing.Size(353, 250);
			this.vTabPage3.TabIndex = 0;
			this.vTabPage3.Text = "Options d\'importation";
			// 
			// vBOption
			// 
            this.vBOption.ActiveLecture = false;
            this.vBOption.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
			this.vBOption.BackColor_ligne2 = System.Drawing.SystemColors.Window;
			this.vBOption.BClone = null;
			this.vBOption.BCreer = null;
			this.vBOption.BModifier = null;
			this.vBOption.BSelect = null;
			this.vBOption.BSupprimer = null;
			this.vBOption.ColorDisable = System.Drawing.SystemColors.GrayText;
			this.vBOption.ColorFondTotal = System.Drawing.SystemColors.Window;
			this.vBOption.ColorGrille = System.Drawing.Color.LightGray;
			this.vBOption.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(242)))), ((int)(((byte)(250)))));
			this.vBOption.ColorSelectContour = System.Drawing.SystemColors.Highlight;
			this.vBOption.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(189)))), ((int)(((byte)(219)))), ((int)(((byte)(248)))));
			this.vBOption.ColorTotal = System.Drawing.SystemColors.WindowText;
			this.vBOption.Columns.AddRange(new Listes.BColumnHeader[] {
            this.bParamName,
            this.bDonnee});
			this.vBOption.Dock = System.Windows.Forms.DockStyle.Fill;
			this.vBOption.FenetrePop = false;
			this.vBOption.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
			this.vBOption.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
			this.vBOption.Location = new System.Drawing.Point(0, 0);
			this.vBOption.Metro = false;
			this.vBOption.Name = "vBOption";
			this.vBOption.SaisieBox = true;
			this.vBOption.SelectNiveauTree = 0;
			this.vBOption.Size = new System.Drawing.Size(353, 250);
			this.vBOption.TabIndex = 0;
			this.vBOption.TailleHeader = 20;
			this.vBOption.Tailleligne = 18;
			this.vBOption.TailleSupHeader = 20;
			this.vBOption.Text = "listeAvecBouton1";
			this.vBOption.TreeColumn = null;
			this.vBOption.TypeFormSaisie = "";
			this.vBOption.ValideEdit += new Listes.BListView.PEdit(this.vBOption_ValideEdit);
            this.vBOption.CanEditLine += vBOption_CanEditLine;
			// 
			// bParamName
			// 
			this.bParamName.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.bParamName.ColForeColor = System.Drawing.Color.Black;
			this.bParamName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.bParamName.ForeColor = System.Drawing.SystemColors.ControlText;
			this.bParamName.IconPackImg = null;
			this.bParamName.ListView = this.vBOption;
			this.bParamName.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.bParamName.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.bParamName.Text = "Nom du paramètre";
			this.bParamName.Width = 150;
			// 
			// bDonnee
			// 
			this.bDonnee.AutoTrie = false;
			this.bDonnee.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.bDonnee.ColForeColor = System.Drawing.Color.Black;
			this.bDonnee.ColonneEdit = true;
			this.bDonnee.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.bDonnee.ForeColor = System.Drawing.SystemColors.ControlText;
      this.bDonnee.FormatChamp = RepCommon.ColumnCasing.ParamValueRefTrans;
			this.bDonnee.IconPackImg = null;
			this.bDonnee.ListView = this.vBOption;
			this.bDonnee.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.bDonnee.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.bDonnee.Text = "Valeurs";
			this.bDonnee.Width = 120;
			// 
			// vTabControl2
			// 
			this.vTabControl2.Controls.Add(this.vTabPage2);
			this.vTabControl2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.vTabControl2.Location = new System.Drawing.Point(0, 0);
			this.vTabControl2.Name = "vTabControl2";
			this.vTabControl2.SelectedIndex = 0;
			this.vTabControl2.Size = new System.Drawing.Size(402, 276);
			this.vTabControl2.TabIndex = 0;
			// 
			// vTabPage2
			// 
			this.vTabPage2.Controls.Add(this.vFiltre);
			this.vTabPage2.Controls.Add(this.vBChamps);
			this.vTabPage2.Location = new System.Drawing.Point(4, 22);
			this.vTabPage2.Name = "vTabPage2";
			this.vTabPage2.Size = new System.Drawing.Size(394, 250);
			this.vTabPage2.TabIndex = 0;
			this.vTabPage2.Text = "Champs de données";
			// 
			// vFiltre
			// 
			this.vFiltre.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.vFiltre.IconSize = 32;
			this.vFiltre.ImageFromIconPack = null;
			this.vFiltre.Location = new System.Drawing.Point(0, 227);
			this.vFiltre.MultiLineLabel = true;
			this.vFiltre.Name = "vFiltre";
			this.vFiltre.Size = new System.Drawing.Size(75, 23);
			this.vFiltre.TabIndex = 0;
			this.vFiltre.Text = "&Filtres";
			this.vFiltre.UseVisualStyleBackColor = true;
			// 
			// vBChamps
			// 
            this.vBChamps.ActiveLecture = false;
			this.vBChamps.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.vBChamps.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
			this.vBChamps.BackColor_ligne2 = System.Drawing.SystemColors.Window;
			this.vBChamps.BClone = null;
			this.vBChamps.BCreer = null;
			this.vBChamps.BModifier = this.vFiltre;
			this.vBChamps.BSelect = null;
			this.vBChamps.BSupprimer = null;
			this.vBChamps.ColorDisable = System.Drawing.SystemColors.GrayText;
			this.vBChamps.ColorFondTotal = System.Drawing.SystemColors.Window;
			this.vBChamps.ColorGrille = System.Drawing.Color.LightGray;
			this.vBChamps.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(242)))), ((int)(((byte)(250)))));
			this.vBChamps.ColorSelectContour = System.Drawing.SystemColors.Highlight;
			this.vBChamps.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(189)))), ((int)(((byte)(219)))), ((int)(((byte)(248)))));
			this.vBChamps.ColorTotal = System.Drawing.SystemColors.WindowText;
			this.vBChamps.Columns.AddRange(new Listes.BColumnHeader[] {
            this.bChampName,
            this.bChampColonne,
            this.bChampDebut,
            this.bChampFin});
			this.vBChamps.FenetrePop = false;
			this.vBChamps.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
			this.vBChamps.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
			this.vBChamps.Location = new System.Drawing.Point(0, 0);
			this.vBChamps.Metro = false;
			this.vBChamps.Name = "vBChamps";
			this.vBChamps.Quarantaine = false;
			this.vBChamps.SaisieBox = true;
			this.vBChamps.SelectNiveauTree = 0;
			this.vBChamps.Size = new System.Drawing.Size(394, 221);
			this.vBChamps.TabIndex = 0;
			this.vBChamps.TailleHeader = 20;
			this.vBChamps.Tailleligne = 18;
			this.vBChamps.TailleSupHeader = 20;
			this.vBChamps.TreeColumn = null;
			this.vBChamps.TypeFormSaisie = "Referencier2020.Parametrages.FiltreChamp, Referencier";
			// 
			// bChampName
			// 
			this.bChampName.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.bChampName.ColForeColor = System.Drawing.Color.Black;
			this.bChampName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.bChampName.ForeColor = System.Drawing.SystemColors.ControlText;
			this.bChampName.IconPackImg = null;
			this.bChampName.ImageIndex = 0;
			this.bChampName.ListView = this.vBChamps;
			this.bChampName.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.bChampName.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.bChampName.Text = "Champs";
			this.bChampName.Width = 90;
			// 
			// bChampColonne
			// 
			this.bChampColonne.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.bChampColonne.ColForeColor = System.Drawing.Color.Black;
			this.bChampColonne.ColonneEdit = true;
			this.bChampColonne.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.bChampColonne.ForeColor = System.Drawing.SystemColors.ControlText;
      this.bChampColonne.FormatChamp = RepCommon.ColumnCasing.ParamChampReferencier;
			this.bChampColonne.IconPackImg = null;
			this.bChampColonne.ListView = this.vBChamps;
			this.bChampColonne.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.bChampColonne.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.bChampColonne.Text = "Colonne";
			this.bChampColonne.TypeSaisie = 1;
			this.bChampColonne.Width = 60;
			// 
			// bChampDebut
			// 
			this.bChampDebut.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.bChampDebut.ColForeColor = System.Drawing.Color.Black;
			this.bChampDebut.ColonneEdit = true;
			this.bChampDebut.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.bChampDebut.ForeColor = System.Drawing.SystemColors.ControlText;
      this.bChampDebut.FormatChamp = RepCommon.ColumnCasing.ParamChampReferencier;
			this.bChampDebut.IconPackImg = null;
			this.bChampDebut.ListView = this.vBChamps;
			this.bChampDebut.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.bChampDebut.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.bChampDebut.Text = "Extraction début";
			this.bChampDebut.TypeSaisie = 1;
			this.bChampDebut.Width = 96;
			// 
			// bChampFin
			// 
			this.bChampFin.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.bChampFin.ColForeColor = System.Drawing.Color.Black;
			this.bChampFin.ColonneEdit = true;
			this.bChampFin.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.bChampFin.ForeColor = System.Drawing.SystemColors.ControlText;
      this.bChampFin.FormatChamp = RepCommon.ColumnCasing.ParamChampReferencier;
			this.bChampFin.IconPackImg = null;
			this.bChampFin.ListView = this.vBChamps;
			this.bChampFin.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.bChampFin.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.bChampFin.Text = "Extraction fin";
			this.bChampFin.TypeSaisie = 1;
			this.bChampFin.Width = 81;
			// 
			// avTypeImport
			// 
			this.avTypeImport.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
			this.avTypeImport.BackColor_ligne2 = System.Drawing.SystemColors.Window;
			this.avTypeImport.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.avTypeImport.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.avTypeImport.DropDownWidth = 178;
			this.avTypeImport.Enumeration = "piu_Referencier2020.Common.TImp";
			this.avTypeImport.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
			this.avTypeImport.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
			this.avTypeImport.FormattingEnabled = true;
			this.avTypeImport.Location = new System.Drawing.Point(116, 35);
			this.avTypeImport.Name = "avTypeImport";
			this.avTypeImport.Size = new System.Drawing.Size(197, 21);
			this.avTypeImport.TabIndex = 5;
			this.avTypeImport.SelectedIndexChanged += new System.EventHandler(this.avTypeImport_SelectedIndexChanged);
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.DefaultExt = "Xml";
			this.openFileDialog1.Filter = "Fichier Xml|*.Xml";
			this.openFileDialog1.RestoreDirectory = true;
			this.openFileDialog1.FileOk += new System.ComponentModel.CancelEventHandler(this.openFileDialog1_FileOk);
			// 
			// ParamReferencier
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.vTabControl1);
			this.Name = "ParamReferencier";
            this.ParentResizable = true;
			this.Size = new System.Drawing.Size(778, 364);
			this.Load += new System.EventHandler(this.ParamReferencier_Load);
			this.vTabControl1.ResumeLayout(false);
			this.vTabPage1.ResumeLayout(false);
			this.vTabPage1.PerformLayout();
			this.vSplitContainer1.Panel1.ResumeLayout(false);
			this.vSplitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.vSplitContainer1)).EndInit();
			this.vSplitContainer1.ResumeLayout(false);
			this.vTabControl3.ResumeLayout(false);
			this.vTabPage3.ResumeLayout(false);
			this.vTabControl2.ResumeLayout(false);
			this.vTabPage2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		

		protected override void Dispose(bool disposing)
		{
			// Disposes the designer container only on explicit disposal, then lets the base
			// release its own resources.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		
	}
}
