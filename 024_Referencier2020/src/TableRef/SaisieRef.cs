/*
 * Editing panel for one ref_mapping record that links a code to a referencer entry and to a row of
 * a lookup table chosen by the mapping type. The host first passes a DataRef through
 * SetBrowseContext, which picks the lookup table and may fix the referencer. The base record flow
 * then builds a MetierRefMapping with CreationMetier or loads one with ModificationMetier.
 * DataLoaded copies the record into the controls, PrepareData copies the controls back, and
 * CheckData validates the result. UpdateIU labels the lookup field and the window title from the
 * same DataRef.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using AvTextBox;
using LienSGBDM;
using LienSGBDM.UIs;
using LoadResources;
using logger;
using norteRo.Metier.Import;
using Parametre;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using TemplateObjet;
using TemplateObjet.API;
using TemplateRecord;
using MelnoBex;

namespace Referencier2020.TableRef
{
    public class SaisieRef : RecordMetier
    {

        /// <summary>
        /// Context supplied by SetBrowseContext; UpdateIU, CreationMetier and GetSQLTableName read
        /// its TypeMapping.
        /// </summary>
        DataRef _DataRef;
        /// <summary>
        /// Business record being edited; set by CreationMetier or ModificationMetier and read by
        /// DataLoaded, PrepareData and CheckData.
        /// </summary>
        MetierRefMapping _MetierRefMapping;

        private System.ComponentModel.IContainer components;
        private VGroupBox vGroupBox1;
        private VLabel vLabel1;
        private SchemaTextBox vCode;
        private AvRechFile avRecherche;
        private VLabel vLabelRef;
        private AvRechFile avReferencier;
        private VLabel vLabel3;

        #region Constructeurs
        public SaisieRef()
        {
            InitializeComponent();

        }
        #endregion Constructeurs

        #region Mise à jour IU

        /// <summary>
        /// Skipped in the designer. Reads _DataRef without a null check, so SetBrowseContext must
        /// have run first.
        /// </summary>
        public override void UpdateIU(UserConfort UserConfort)
        {
            if (Params.DesignMode)
                return;
            base.UpdateIU(UserConfort);
            // Category and level types take their caption from the user's local settings, and the
            // other types from a translated fixed label; types not listed keep the designer text.
            switch (_DataRef.TypeMapping)
            {
                case MetierRefMapping.TypeRefMapping.CATEGORIE1:
                    vLabelRef.Text = FormatString.Style(CurrentUser.Params.LocalComportement.Categorie1);
                    break;
                case MetierRefMapping.TypeRefMapping.CATEGORIE2:
                    vLabelRef.Text = FormatString.Style(CurrentUser.Params.LocalComportement.Categorie2);
                    break;
                case MetierRefMapping.TypeRefMapping.CATEGORIE3:
                    vLabelRef.Text = FormatString.Style(CurrentUser.Params.LocalComportement.Categorie3);
                    break;
                case MetierRefMapping.TypeRefMapping.CATEGORIE4:
                    vLabelRef.Text = FormatString.Style(CurrentUser.Params.LocalComportement.Categorie4);
                    break;
                case MetierRefMapping.TypeRefMapping.NIVEAU1:
                    vLabelRef.Text = FormatString.Style(CurrentUser.Params.LocalComportement.Niveau1);
                    break;
                case MetierRefMapping.TypeRefMapping.NIVEAU2:
                    vLabelRef.Text = FormatString.Style(CurrentUser.Params.LocalComportement.Niveau2);
                    break;
                case MetierRefMapping.TypeRefMapping.NIVEAU3:
                    vLabelRef.Text = FormatString.Style(CurrentUser.Params.LocalComportement.Niveau3);
                    break;
                case MetierRefMapping.TypeRefMapping.NIVEAU4:
                    vLabelRef.Text = FormatString.Style(CurrentUser.Params.LocalComportement.Niveau4);
                    break;
                case MetierRefMapping.TypeRefMapping.MARQUE:
                    vLabelRef.Text = LoadPack.Translate("Marque");
                    break;
                case MetierRefMapping.TypeRefMapping.COLLECTION:
                    vLabelRef.Text = LoadPack.Translate("Collection");
                    break;
                case MetierRefMapping.TypeRefMapping.MAGASIN:
                    vLabelRef.Text = LoadPack.Translate("Magasin");
                    break;
                case MetierRefMapping.TypeRefMapping.SAISON:
                    vLabelRef.Text = LoadPack.Translate("Saison");
                    break;
                case MetierRefMapping.TypeRefMapping.RFS:
                    vLabelRef.Text = LoadPack.Translate("classification/Sous-famille");
                    break;
                case MetierRefMapping.TypeRefMapping.FOURNISSEUR:
                    vLabelRef.Text = LoadPack.Translate("Fournisseur");
                    break;
                case MetierRefMapping.TypeRefMapping.GRILLETAILLE:
                    vLabelRef.Text = LoadPack.Translate("Grille de tailles");
                    break;
            }

            // An empty _Reference means a new record, so the title says creation; otherwise it
            // says modification, using the same caption.
            if (_Reference == "")
            {
                FindForm().Text = LoadPack.StringFormat("Création d'un lien de référencier de \"{0}\"", vLabelRef.Text);
            }
            else
            {
                FindForm().Text = LoadPack.StringFormat("Modification d'un lien de référencier de \"{0}\"", vLabelRef.Text);
            }
        }

        #endregion Mise à jour IU

        #region Surcharge

        /// <summary>
        /// Points the lookup field at the table that matches the mapping type. A non-empty
        /// No_Referencier preselects that referencer and locks the field, so every mapping made
        /// from this context uses it.
        /// </summary>
        public override void SetBrowseContext(object Data)
        {
            _DataRef = (DataRef)Data;
            avRecherche.TableToUse = _DataRef.TableRecherche;
            if (_DataRef.No_Referencier != "")
            {
                avReferencier.Choix = _DataRef.No_Referencier;
                avReferencier.Enabled = false;
            }
            else
                avReferencier.Enabled = true;
        }

        /// <summary>
        /// Copies the loaded record into the fields. The referencer field is locked afterwards, so
        /// an existing mapping cannot be moved to another referencer here.
        /// </summary>
        protected override void DataLoaded(object LoadedData)
        {
            vCode.Text = _MetierRefMapping.CodeMapping;
            avRecherche.NextGenChoix = _MetierRefMapping.NoLien;
            avReferencier.NextGenChoix = _MetierRefMapping.NoParamReferencier;
            avReferencier.Enabled = false;
        }

        /// <summary>
        /// Loads the existing mapping for _Reference through a front-end context built on the
        /// supplied reader, and keeps it for DataLoaded and PrepareData.
        /// </summary>
        protected override CMetier ModificationMetier(SQLDirectReader LoadingTraitment)
        {
            _MetierRefMapping = MetierRefMapping.LoadFromRefMapping(new ContexteFrontEnd(LoadingTraitment),
                                                                    Convert.ToString(_Reference));
            return _MetierRefMapping;
        }

        protected override CMetier CreationMetier()
        {
            // Without a context, the new record gets the enum's zero value as its type.
            MetierRefMapping.TypeRefMapping type= default(MetierRefMapping.TypeRefMapping);

            if (_DataRef != null)
                type = _DataRef.TypeMapping;

            _MetierRefMapping = new MetierRefMapping(type);
            return _MetierRefMapping;
        }


        /// <summary>
        /// Runs after the base preparation and writes the three field values into
        /// _MetierRefMapping, which CheckData validates.
        /// </summary>
        protected override void PrepareData()
        {
            base.PrepareData();
            _MetierRefMapping.NoParamReferencier = avReferencier.NextGenChoix;
            _MetierRefMapping.NoLien = avRecherche.NextGenChoix;
            _MetierRefMapping.CodeMapping = vCode.Text;
        }

        protected override bool CheckData()

        {
            // Validation is delegated to the business object, and the callback maps each error
            // code to the field at fault. An empty or duplicate code marks vCode, and a missing
            // link makes the matching lookup field report that it must exist; other codes mark
            // nothing.
            return _MetierRefMapping.CheckData(new ContexteFrontEnd(new ProgressTraitment(null, null, null)), (sender, er) =>
            {
                switch ((MetierRefMapping.CheckDataEnError)er.Erreur)
                {
                    case MetierRefMapping.CheckDataEnError.CodeVide:
                    case MetierRefMapping.CheckDataEnError.CodeDejaExistant:
                        new VCtrlHotSpot(vCode, 150994945);
                        break;
                    case MetierRefMapping.CheckDataEnError.LienReferencierNull:
                        avReferencier.CheckMustExist(true);
                        break;
                    case MetierRefMapping.CheckDataEnError.LienTableauReferenceNull:
                        avRecherche.CheckMustExist(true);
                        break;
                }
            });
        }

        #endregion Surchage

        #region Implémentation RecordMetier

        protected override string GetSQLTableName()
        {

            // The table name is the mapping type's enum name, or an empty string when no context
            // has been set.
            if (_DataRef != null)
                return _DataRef.TypeMapping.ToString();
            else
                return "";
        }

        protected override string GetTitleOnCreate()
        {
            // Reuses the title that UpdateIU set on the form.
            return FindForm().Text;
        }

        protected override string GetTitleOnUpdate()
        {

            return LoadPack.StringFormat("Modification d'un lien de référencier de \"{0}\"", vLabelRef.Text);
        }

        private void SaisieRef_ParentChanged(object sender, EventArgs e)
        {
            // Subscribes to the form's Shown event so that, in modification mode, focus lands on
            // the lookup field once the form appears; in creation mode the default focus is kept.
            if (FindForm() is VForm)
            {
                (FindForm() as VForm).Shown += (s, ee) =>
                    {
                        if (Visible)
                            if (!_CreationMode)
                                avRecherche.Focus();
                    };
            }
        }
        #endregion Implémentation RecordMetier

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.vGroupBox1 = new VGroupBox();
            this.avReferencier = new AvRechFile();
            this.vLabel3 = new VLabel();
            this.avRecherche = new AvRechFile();
            this.vLabelRef = new VLabel();
            this.vLabel1 = new VLabel();
            this.vCode = new SchemaTextBox();
            this.vGroupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // TableSchema
            // 
            this.TableSchema.Table = "ref_mapping";
            // 
            // vGroupBox1
            // 
            this.vGroupBox1.BackColor = SystemColors.Control;
            this.vGroupBox1.Controls.Add(this.avReferencier);
            this.vGroupBox1.Controls.Add(this.vLabel3);
            this.vGroupBox1.Controls.Add(this.avRecherche);
            this.vGroupBox1.Controls.Add(this.vLabelRef);
            this.vGroupBox1.Controls.Add(this.vLabel1);
            this.vGroupBox1.Controls.Add(this.vCode);
            this.vGroupBox1.Dock = DockStyle.Fill;
            this.vGroupBox1.Location = new Point(0, 0);
            this.vGroupBox1.Name = "vGroupBox1";
            this.vGroupBox1.Size = new Size(386, 103);
            this.vGroupBox1.TabIndex = 0;
            this.vGroupBox1.TabStop = false;
            this.vGroupBox1.Text = "Mappage";
            // 
            // avReferencier
            // 
            this.avReferencier.BackColor = SystemColors.Control;
            this.avReferencier.FormSize = new Size(0, 0);
            this.avReferencier.IgnoreRef = "";
            this.avReferencier.Location = new Point(195, 19);
            this.avReferencier.MaxLength = 32767;
            this.avReferencier.Name = "avReferencier";
            this.avReferencier.Size = new Size(176, 20);
            this.avReferencier.TabIndex = 1;
            this.avReferencier.TableToUse = AvRechFile.table.ParamReferencier;
            // 
            // vLabel3
            // 
            this.vLabel3.BackColor = SystemColors.Control;
            this.vLabel3.ForeColor = SystemColors.WindowText;
            this.vLabel3.Location = new Point(6, 19);
            this.vLabel3.Name = "vLabel3";
            this.vLabel3.Size = new Size(170, 21);
            this.vLabel3.TabIndex = 0;
            this.vLabel3.Text = "Référencier";
            this.vLabel3.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // avRecherche
            // 
            this.avRecherche.BackColor = SystemColors.Control;
            this.avRecherche.FormSize = new Size(0, 0);
            this.avRecherche.IgnoreRef = "";
            this.avRecherche.Location = new Point(195, 72);
            this.avRecherche.MaxLength = 32767;
            this.avRecherche.Name = "avRecherche";
            this.avRecherche.Size = new Size(176, 20);
            this.avRecherche.TabIndex = 5;
            // 
            // vLabelRef
            // 
            this.vLabelRef.BackColor = SystemColors.Control;
            this.vLabelRef.ForeColor = SystemColors.WindowText;
            this.vLabelRef.Location = new Point(6, 72);
            this.vLabelRef.Name = "vLabelRef";
            this.vLabelRef.Size = new Size(170, 21);
            this.vLabelRef.TabIndex = 4;
            this.vLabelRef.Text = "Référence polaris";
            this.vLabelRef.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // vLabel1
            // 
            this.vLabel1.AutoSize = true;
            this.vLabel1.BackColor = SystemColors.Control;
            this.vLabel1.ForeColor = SystemColors.WindowText;
            this.vLabel1.Location = new Point(6, 49);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new Size(111, 13);
            this.vLabel1.TabIndex = 2;
            this.vLabel1.Text = "Référence fournisseur";
            // 
            // vCode
            // 
            this.vCode.Champs = "code_mapping";
            this.vCode.FileSchema = this.TableSchema;
            this.vCode.ForceColor = false;
            this.vCode.Location = new Point(195, 46);
            this.vCode.Name = "vCode";
            this.vCode.Size = new Size(176, 20);
            this.vCode.SupportTransparency = false;
            this.vCode.TabIndex = 3;
            this.vCode.TextInterieur = "";
            // 
            // SaisieRef
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.BackColor = SystemColors.Control;
            this.Controls.Add(this.vGroupBox1);
            this.Name = "SaisieRef";
            this.Size = new Size(386, 103);
            this.ParentChanged += new EventHandler(this.SaisieRef_ParentChanged);
            this.vGroupBox1.ResumeLayout(false);
            this.vGroupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
