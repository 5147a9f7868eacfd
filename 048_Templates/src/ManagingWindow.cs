/*
 * Builds a list-management window around a Browse control, which enables and drives the Create,
 * Modify, Delete and Select buttons. At load, the window subscribes to the browse's creation and
 * modification events and reads the list. Each event builds the entry form named by the browse and
 * keeps it in Fiches while it is open; the list is read again when the form closes. Select passes
 * the chosen reference out and closes the window.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Browse;
using Listes;
using LoadResources;
using MelnoBex;
using MelnoBex.Templates;
using TemplateObjet;

namespace Templates
{
    /// <summary>
    /// Fenêtre de gestion d'une table : an introduction text and picture, the list of the rows
    /// (browse, in the first tab), and the buttons Create, Modify, Delete, Select and Close. The
    /// buttons drive the list; a row created or modified opens the list's entry form
    /// (browse.TypeFormSaisie) with what the list's handlers gave (BrowseContext), and the list is
    /// read again when that form closes. Select hands the selected row to OnSelect.
    /// </summary>
    public class ManagingWindow : ManagingParent
    {
        private IContainer components;
        protected VSeparator vSeparator1;
        protected VSeparator vSeparator2;
        protected VLabel vLabelTxt;
        protected VButtonTemplate vButtonClose;
        protected VButtonTemplate vButtonSelect;
        protected VButtonTemplate vButtonCreate;
        protected VButtonTemplate vButtonModify;
        protected VButtonTemplate vButtonDelete;
        protected VPictureBox vPictureBox;
        protected VTabControl vTabControl;
        protected VTabPage vTabPageMain;
        protected Browse.Browse browse;

        public ManagingWindow()
        {
            InitializeComponent();
            // The buttons exist only after InitializeComponent, so they are handed to the browse
            // afterwards; Create, Modify and Delete have no click handler of their own here.
            browse.BCreer = vButtonCreate;
            browse.BModifier = vButtonModify;
            browse.BSupprimer = vButtonDelete;
            browse.BSelect = vButtonSelect;
        }

        /// <summary>
        /// Text shown above the list.
        /// </summary>
        [DefaultValue("")]
        public string Intro
        {
            get { return vLabelTxt.Text; }
            set { vLabelTxt.Text = value; }
        }

        /// <summary>
        /// Name of the icon-pack picture shown beside the introduction.
        /// </summary>
        [DefaultValue(null)]
        public string Picture
        {
            get { return vPictureBox.ImageFromIconPack; }
            set { vPictureBox.ImageFromIconPack = value; }
        }

        /// <summary>
        /// Right the user needs to use the window.
        /// </summary>
        public IOLicence.CSTRights Rights { get; set; }

        /// <summary>
        /// Themes the window and reads the list. Subclasses set the list's query here, before
        /// calling it.
        /// </summary>
        public virtual void UpdateIU(UserConfort UserConfort)
        {
            VUserControl.IUpDateIUControl(this, UserConfort);
            browse.GeneListe();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Subscribed once the subclasses' own handlers are, so these see the context they set.
            browse.EventCreation += OuvrirFiche;
            browse.EventModification += OuvrirFiche;
            UpdateIU(UserConfort);
        }

        /// <summary>
        /// Opens the entry form of the list on the row of the event (a new one for a creation).
        /// </summary>
        private void OuvrirFiche(object sender, BrowseEventDataArgs e)
        {
            // A cancelled event, or a list with no entry form, opens nothing.
            if (e.Cancel || browse.TypeFormSaisie.Trim() == "")
                return;
            // "Namespace.Form, Assembly": a form of an assembly that no longer exists is looked
            // for in this one, where the parts now are.
            string nom = browse.TypeFormSaisie.Split(',')[0].Trim();
            // GetType with false gives null instead of throwing. For "Ns.Fiche, Asm", nom is
            // "Ns.Fiche", which is looked up in this assembly when Asm cannot supply the type.
            Type type = Type.GetType(browse.TypeFormSaisie, false) ?? typeof(ManagingWindow).Assembly.GetType(nom);
            if (type == null)
                throw new LException("Fiche {0} introuvable", nom);
            // The type needs a public parameterless constructor and must implement IFormLier, or
            // this line throws.
            var fiche = (IFormLier)Activator.CreateInstance(type);
            Fiches.Add(fiche);
            var form = fiche as Form;
            if (form != null)
                form.FormClosed += (s, a) =>
                {
                    Fiches.Remove(fiche);
                    // The window may already be disposed when the form closes; its list is then
                    // left alone.
                    if (!IsDisposed)
                        browse.GeneListe();
                };
            fiche.SetBrowseContext(e.BrowseContext);
            // A creation passes null as the reference, so the form starts on a new record.
            fiche.Ouvrir(this, e.Creation ? null : e.ChampDeReference);
        }

        private void vButtonSelect_Click(object sender, EventArgs e)
        {
            // Without a valid selection, the window stays open and nothing is handed out.
            if (!browse.SelectValide())
                return;
            OnOnSelect(browse.ChampDeReference);
            Close();
        }

        private void vButtonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the controls: the list fills the only tab, the buttons are anchored to the
        /// bottom, and Close is the CancelButton, so Escape closes the window.
        /// </summary>
        private void InitializeComponent()
        {
            this.vSeparator1 = new MelnoBex.VSeparator();
            this.vSeparator2 = new MelnoBex.VSeparator();
            this.vLabelTxt = new MelnoBex.VLabel();
            this.vButtonClose = new MelnoBex.Templates.VButtonTemplate();
            this.vButtonSelect = new MelnoBex.Templates.VButtonTemplate();
            this.vButtonCreate = new MelnoBex.Templates.VButtonTemplate();
            this.vButtonModify = new MelnoBex.Templates.VButtonTemplate();
            this.vButtonDelete = new MelnoBex.Templates.VButtonTemplate();
            this.vPictureBox = new MelnoBex.VPictureBox();
            this.vTabControl = new MelnoBex.VTabControl();
            this.vTabPageMain = new MelnoBex.VTabPage();
            this.browse = new Browse.Browse();
            ((System.ComponentModel.ISupportInitialize)(this.vPictureBox)).BeginInit();
            this.vTabControl.SuspendLayout();
            this.vTabPageMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // vPictureBox
            // 
            this.vPictureBox.Location = new System.Drawing.Point(8, 8);
            this.vPictureBox.Name = "vPictureBox";
            this.vPictureBox.Size = new System.Drawing.Size(48, 48);
            this.vPictureBox.TabStop = false;
            // 
            // vLabelTxt
            // 
            this.vLabelTxt.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vLabelTxt.Location = new System.Drawing.Point(64, 8);
            this.vLabelTxt.Name = "vLabelTxt";
            this.vLabelTxt.Size = new System.Drawing.Size(449, 40);
            this.vLabelTxt.Text = "";
            // 
            // vSeparator1
            // 
            this.vSeparator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vSeparator1.Location = new System.Drawing.Point(64, 48);
            this.vSeparator1.Name = "vSeparator1";
            this.vSeparator1.Size = new System.Drawing.Size(449, 16);
            // 
            // vTabControl
            // 
            this.vTabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vTabControl.Controls.Add(this.vTabPageMain);
            this.vTabControl.Location = new System.Drawing.Point(8, 64);
            this.vTabControl.Name = "vTabControl";
            this.vTabControl.SelectedIndex = 0;
            this.vTabControl.Size = new System.Drawing.Size(509, 183);
            this.vTabControl.TabIndex = 0;
            // 
            // vTabPageMain
            // 
            this.vTabPageMain.Controls.Add(this.browse);
            this.vTabPageMain.Location = new System.Drawing.Point(4, 22);
            this.vTabPageMain.Name = "vTabPageMain";
            this.vTabPageMain.Size = new System.Drawing.Size(501, 157);
            this.vTabPageMain.Text = "Liste";
            // 
            // browse
            // 
            this.browse.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browse.Name = "browse";
            this.browse.Size = new System.Drawing.Size(501, 157);
            this.browse.TabIndex = 0;
            // 
            // vSeparator2
            // 
            this.vSeparator2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vSeparator2.Location = new System.Drawing.Point(8, 245);
            this.vSeparator2.Name = "vSeparator2";
            this.vSeparator2.Size = new System.Drawing.Size(505, 16);
            // 
            // vButtonCreate
            // 
            this.vButtonCreate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.vButtonCreate.ButtonTemplate = MelnoBex.Templates.VButtonTemplateType.Create;
            this.vButtonCreate.Location = new System.Drawing.Point(8, 261);
            this.vButtonCreate.Name = "vButtonCreate";
            this.vButtonCreate.TabIndex = 1;
            // 
            // vButtonModify
            // 
            this.vButtonModify.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.vButtonModify.ButtonTemplate = MelnoBex.Templates.VButtonTemplateType.Modify;
            this.vButtonModify.Location = new System.Drawing.Point(88, 261);
            this.vButtonModify.Name = "vButtonModify";
            this.vButtonModify.TabIndex = 2;
            // 
            // vButtonDelete
            // 
            this.vButtonDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.vButtonDelete.ButtonTemplate = MelnoBex.Templates.VButtonTemplateType.Delete;
            this.vButtonDelete.Location = new System.Drawing.Point(168, 261);
            this.vButtonDelete.Name = "vButtonDelete";
            this.vButtonDelete.TabIndex = 3;
            // 
            // vButtonSelect
            // 
            this.vButtonSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.vButtonSelect.ButtonTemplate = MelnoBex.Templates.VButtonTemplateType.Select;
            this.vButtonSelect.Location = new System.Drawing.Point(341, 261);
            this.vButtonSelect.Name = "vButtonSelect";
            this.vButtonSelect.TabIndex = 4;
            this.vButtonSelect.Click += new System.EventHandler(this.vButtonSelect_Click);
            // 
            // vButtonClose
            // 
            this.vButtonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.vButtonClose.ButtonTemplate = MelnoBex.Templates.VButtonTemplateType.Fermer;
            this.vButtonClose.Location = new System.Drawing.Point(438, 261);
            this.vButtonClose.Name = "vButtonClose";
            this.vButtonClose.TabIndex = 5;
            this.vButtonClose.Click += new System.EventHandler(this.vButtonClose_Click);
            // 
            // ManagingWindow
            // 
            this.CancelButton = this.vButtonClose;
            this.ClientSize = new System.Drawing.Size(521, 291);
            this.Controls.Add(this.vTabControl);
            this.Controls.Add(this.vSeparator1);
            this.Controls.Add(this.vPictureBox);
            this.Controls.Add(this.vLabelTxt);
            this.Controls.Add(this.vSeparator2);
            this.Controls.Add(this.vButtonCreate);
            this.Controls.Add(this.vButtonModify);
            this.Controls.Add(this.vButtonDelete);
            this.Controls.Add(this.vButtonSelect);
            this.Controls.Add(this.vButtonClose);
            this.Name = "ManagingWindow";
            this.Text = "ManagingWindow";
            ((System.ComponentModel.ISupportInitialize)(this.vPictureBox)).EndInit();
            this.vTabControl.ResumeLayout(false);
            this.vTabPageMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
