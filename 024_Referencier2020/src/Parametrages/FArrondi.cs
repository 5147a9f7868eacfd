/*
 * Dialog that hosts a ControlArrondi for editing an Arrondi value. The caller passes the value in
 * through the constructor or the Arrondi property, shows the form, and on an OK result reads the
 * edited value back from the same property.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Parametrage.Controls;
using TemplateObjet.ParamsControl.TypeParametre;
using MelnoBex;
using MelnoBex.Templates;

namespace Referencier2020.Parametrages
{
    public class FArrondi : AvForm.VForm
    {
        private System.ComponentModel.IContainer components;
        private ControlArrondi controlArrondi1;
        private VButtonTemplate vAnnuler;
        private VButtonTemplate vOk;
        private VTabControl vTabControl1;
        private VTabPage vTabPage1;

        #region PROPRIETES

        /// <summary>
        /// Reads and writes straight through to the embedded control, so the value is whatever the
        /// control currently holds.
        /// </summary>
        public Arrondi Arrondi
        {
            get { return controlArrondi1.Arrondi; }
            set { controlArrondi1.Arrondi = value; }
        }

        #endregion

        public FArrondi()
        {
            InitializeComponent();
        }

        public FArrondi(Arrondi Arrondi)
            : this()
        {
            // Runs after this() has called InitializeComponent, so it replaces the Arrondi loaded
            // from resources there.
            this.controlArrondi1.Arrondi = Arrondi;
        }

        private void vAnnuler_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void vOk_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FArrondi));
            this.controlArrondi1 = new ControlArrondi();
            this.vAnnuler = new VButtonTemplate();
            this.vOk = new VButtonTemplate();
            this.vTabControl1 = new VTabControl();
            this.vTabPage1 = new VTabPage();
            this.vTabControl1.SuspendLayout();
            this.vTabPage1.SuspendLayout();
            this.SuspendLayout();
            // 
            // controlArrondi1
            // 
            this.controlArrondi1.Arrondi = ((Arrondi)(resources.GetObject("controlArrondi1.Arrondi")));
            this.controlArrondi1.BackColor = SystemColors.Control;
            this.controlArrondi1.Dock = DockStyle.Fill;
            this.controlArrondi1.Location = new Point(0, 0);
            this.controlArrondi1.Name = "controlArrondi1";
            this.controlArrondi1.Size = new Size(578, 281);
            this.controlArrondi1.TabIndex = 0;
            // 
            // vAnnuler
            // 
            this.vAnnuler.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.vAnnuler.ButtonTemplate = VButtonTemplateType.Annuler;
            this.vAnnuler.DialogResult = DialogResult.Cancel;
            this.vAnnuler.IconSize = 32;
            this.vAnnuler.Image = null;
            this.vAnnuler.ImageAlign = ContentAlignment.MiddleLeft;
            this.vAnnuler.ImageFromIconPack = "Annuler";
            this.vAnnuler.Location = new Point(523, 325);
            this.vAnnuler.MultiLineLabel = true;
            this.vAnnuler.Name = "vAnnuler";
            this.vAnnuler.Size = new Size(75, 23);
            this.vAnnuler.TabIndex = 1;
            this.vAnnuler.Text = "&Annuler";
            this.vAnnuler.UseVisualStyleBackColor = true;
            this.vAnnuler.Click += new EventHandler(this.vAnnuler_Click);
            // 
            // vOk
            // 
            this.vOk.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.vOk.ButtonTemplate = VButtonTemplateType.Ok;
            this.vOk.DialogResult = DialogResult.OK;
            this.vOk.IconSize = 32;
            this.vOk.Image = null;
            this.vOk.ImageAlign = ContentAlignment.MiddleLeft;
            this.vOk.ImageFromIconPack = "Ok";
            this.vOk.Location = new Point(442, 325);
            this.vOk.MultiLineLabel = true;
            this.vOk.Name = "vOk";
            this.vOk.Size = new Size(75, 23);
            this.vOk.TabIndex = 2;
            this.vOk.Text = "&Valider";
            this.vOk.UseVisualStyleBackColor = true;
            this.vOk.Click += new EventHandler(this.vOk_Click);
            // 
            // vTabControl1
            // 
            this.vTabControl1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.vTabControl1.Controls.Add(this.vTabPage1);
            this.vTabControl1.Location = new Point(12, 12);
            this.vTabControl1.Name = "vTabControl1";
            this.vTabControl1.SelectedIndex = 0;
            this.vTabControl1.Size = new Size(586, 307);
            this.vTabControl1.TabIndex = 3;
            // 
            // vTabPage1
            // 
            this.vTabPage1.Controls.Add(this.controlArrondi1);
            this.vTabPage1.Location = new Point(4, 22);
            this.vTabPage1.Name = "vTabPage1";
            this.vTabPage1.Size = new Size(578, 281);
            this.vTabPage1.TabIndex = 0;
            this.vTabPage1.Text = "Paramétrage des arrondis des prix de ventes";
            // 
            // FArrondi
            // 
            this.AcceptButton = this.vOk;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.vAnnuler;
            this.ClientSize = new Size(610, 360);
            this.Controls.Add(this.vTabControl1);
            this.Controls.Add(this.vOk);
            this.Controls.Add(this.vAnnuler);
            this.Name = "FArrondie";
            this.Text = "Gestion des Arrondis des prix de ventes";
            this.vTabControl1.ResumeLayout(false);
            this.vTabPage1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
