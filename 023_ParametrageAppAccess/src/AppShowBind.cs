/*
 * Shows a fixed dialog for pairing an external application with the service. The constructor fills
 * labels with the service URL, PIN code and certificate fingerprint from a bind response, and
 * draws a QR code of the URL. The bind button appears only when the first app info is a web
 * catalogue API. The URL label and the bind button hand addresses to Process.Start.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using Lids = LienSGBDM.UIs;
using MelnoBex;
using MelnoBex.Templates;
using norroZo.Core;
using System.Diagnostics;
using Zen.Barcode;

namespace Parametrage.AppAccess
{
    internal class AppShowBind : VForm
    {
        private IContainer components;
        private VButtonTemplate vButtonTemplateOk;
        private VLabel label2;
        private Lids.FileSchema fileSchema1;
        private VPanel panel2;
        private VPanel panel1;
        private VPanel vPanel1;
        private VLabel vLabel1;
        private PictureBox pictureBoxQrCode;
        private VLabel vLabel3;
        private VLabel vLabel2;
        private VLabel vLabelPinCode;
        private VLabel vLabelURL;
        private VButton vButtonBind;
        private Panel vPanel2;
        private VLabel vLabelCFP;
        private VLabel vLabel5;

        public AppShowBind()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to this() so that every control exists before its text is set.
        /// </summary>
        public AppShowBind(MetierAppAccess app, MetierAppAccess.AppBindResponse bindParams) : this()
        {
            this.Text = string.Format("Association {0}", app.GetAppAccessTitle());

            vLabelURL.Text = bindParams.URL;
            vLabelPinCode.Text = bindParams.PinCode;
            vLabelCFP.Text = bindParams.CFP;
            
            string text = bindParams.URL;
            // The QR code encodes only the URL, not the PIN or fingerprint.
            pictureBoxQrCode.Image = Zen.Barcode.BarcodeDrawFactory.CodeQr.Draw(text, 60);

            // Throws UriFormatException if the URL is not absolute, which aborts building the
            // dialog.
            var uriGestion = new Uri(vLabelURL.Text);
            var uriWebCatalog = new UriBuilder(uriGestion.Scheme, uriGestion.Host, uriGestion.Port, "/app-bind/");
            // The null and length checks come first so that AppsInfo[0] is never read from a null
            // or empty array.
            vButtonBind.Visible = app.AppsInfo != null && app.AppsInfo.Length > 0 && app.AppsInfo[0].Type == AppInfo.AppType.WebCatalogueAPI;
            // En cas de version distante on peux essayer de mettre le texte dans le presse papier
            try { Clipboard.SetText(uriWebCatalog.Uri.ToString()); } catch { };
        }

        private void vButtonTemplateOk_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void vLabelURL_Click(object sender, EventArgs e)
        {
            Process.Start(vLabelURL.Text);
        }

        private void vButtonBind_Click(object sender, EventArgs e)
        {
            // Derives the same /app-bind/ address as the constructor, from the current label text.
            var uriGestion = new Uri(vLabelURL.Text);
            var uriWebCatalog = new UriBuilder(uriGestion.Scheme, uriGestion.Host, uriGestion.Port, "/app-bind/");
            Process.Start(uriWebCatalog.Uri.ToString());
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
            this.components = new Container();
            this.vButtonTemplateOk = new VButtonTemplate();
            this.label2 = new VLabel();
            this.fileSchema1 = new Lids.FileSchema(this.components);
            this.panel2 = new VPanel();
            this.vButtonBind = new VButton();
            this.panel1 = new VPanel();
            this.vPanel2 = new Panel();
            this.pictureBoxQrCode = new PictureBox();
            this.vPanel1 = new VPanel();
            this.vLabelCFP = new VLabel();
            this.vLabel5 = new VLabel();
            this.vLabelPinCode = new VLabel();
            this.vLabelURL = new VLabel();
            this.vLabel3 = new VLabel();
            this.vLabel2 = new VLabel();
            this.vLabel1 = new VLabel();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.vPanel2.SuspendLayout();
            ((ISupportInitialize)(this.pictureBoxQrCode)).BeginInit();
            this.vPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // vButtonTemplateOk
            // 
            this.vButtonTemplateOk.ButtonTemplate = VButtonTemplateType.Fermer;
            this.vButtonTemplateOk.Location = new Point(250, 13);
            this.vButtonTemplateOk.Name = "vButtonTemplateOk";
            this.vButtonTemplateOk.TabIndex = 1;
            this.vToolTip.SetToolTip(this.vButtonTemplateOk, "Ferme la fenêtre");
            this.vButtonTemplateOk.UseVisualStyleBackColor = true;
            this.vButtonTemplateOk.Click += new EventHandler(this.vButtonTemplateOk_Click);
            // 
            // label2
            // 
            this.label2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label2.Location = new Point(3, 3);
            this.label2.Name = "label2";
            this.label2.Size = new Size(331, 36);
            this.label2.TabIndex = 2;
            this.label2.Text = "Si vous le pouvez, scannez le QR-Ccode suivant avec votre périphérique :";
            this.label2.TextAlign = ContentAlignment.MiddleCenter;
            this.vToolTip.SetToolTip(this.label2, "");
            // 
            // fileSchema1
            // 
            this.fileSchema1.Table = "app_externe";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.vButtonBind);
            this.panel2.Controls.Add(this.vButtonTemplateOk);
            this.panel2.Dock = DockStyle.Bottom;
            this.panel2.Location = new Point(2, 473);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(337, 48);
            this.panel2.TabIndex = 3;
            this.vToolTip.SetToolTip(this.panel2, "");
            // 
            // vButtonBind
            // 
            this.vButtonBind.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.vButtonBind.IconSize = 32;
            this.vButtonBind.ImageAlign = ContentAlignment.MiddleLeft;
            this.vButtonBind.ImageFromIconPack = null;
            this.vButtonBind.Location = new Point(7, 13);
            this.vButtonBind.MultiLineLabel = true;
            this.vButtonBind.Name = "vButtonBind";
            this.vButtonBind.Size = new Size(236, 23);
            this.vButtonBind.TabIndex = 2;
            this.vButtonBind.Text = "Communiquer les identifiants";
            this.vToolTip.SetToolTip(this.vButtonBind, "");
            this.vButtonBind.UseVisualStyleBackColor = true;
            this.vButtonBind.Click += new EventHandler(this.vButtonBind_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.vPanel2);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new Point(2, 2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(337, 261);
            this.panel1.TabIndex = 0;
            this.vToolTip.SetToolTip(this.panel1, "");
            // 
            // vPanel2
            // 
            this.vPanel2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.vPanel2.BackColor = SystemColors.ControlLightLight;
            this.vPanel2.Controls.Add(this.pictureBoxQrCode);
            this.vPanel2.Location = new Point(7, 42);
            this.vPanel2.Name = "vPanel2";
            this.vPanel2.Size = new Size(325, 213);
            this.vPanel2.TabIndex = 4;
            this.vToolTip.SetToolTip(this.vPanel2, "");
            // 
            // pictureBoxQrCode
            // 
            this.pictureBoxQrCode.BackgroundImageLayout = ImageLayout.Center;
            this.pictureBoxQrCode.Location = new Point(79, 18);
            this.pictureBoxQrCode.Name = "pictureBoxQrCode";
            this.pictureBoxQrCode.Size = new Size(180, 180);
            this.pictureBoxQrCode.TabIndex = 3;
            this.pictureBoxQrCode.TabStop = false;
            this.vToolTip.SetToolTip(this.pictureBoxQrCode, "");
            // 
            // vPanel1
            // 
            this.vPanel1.Controls.Add(this.vLabelCFP);
            this.vPanel1.Controls.Add(this.vLabel5);
            this.vPanel1.Controls.Add(this.vLabelPinCode);
            this.vPanel1.Controls.Add(this.vLabelURL);
            this.vPanel1.Controls.Add(this.vLabel3);
            this.vPanel1.Controls.Add(this.vLabel2);
            this.vPanel1.Controls.Add(this.vLabel1);
            this.vPanel1.Dock = DockStyle.Fill;
            this.vPanel1.Location = new Point(2, 263);
            this.vPanel1.Name = "vPanel1";
            this.vPanel1.Size = new Size(337, 210);
            this.vPanel1.TabIndex = 3;
            this.vToolTip.SetToolTip(this.vPanel1, "");
            // 
            // vLabelCFP
            // 
            this.vLabelCFP.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.vLabelCFP.ColorFix = true;
            this.vLabelCFP.Cursor = Cursors.Hand;
            this.vLabelCFP.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.vLabelCFP.ForeColor = SystemColors.Highlight;
            this.vLabelCFP.Location = new Point(4, 62);
            this.vLabelCFP.Name = "vLabelCFP";
            this.vLabelCFP.Size = new Size(328, 30);
            this.vLabelCFP.TabIndex = 8;
            this.vLabelCFP.Text = "XX : XX : XX : XX : XX : XX : XX : XX";
            this.vLabelCFP.TextAlign = ContentAlignment.MiddleCenter;
            this.vToolTip.SetToolTip(this.vLabelCFP, "");
            // 
            // vLabel5
            // 
            this.vLabel5.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.vLabel5.ColorFix = true;
            this.vLabel5.ForeColor = SystemColors.ControlDarkDark;
            this.vLabel5.Location = new Point(29, 41);
            this.vLabel5.Name = "vLabel5";
            this.vLabel5.Size = new Size(286, 20);
            this.vLabel5.TabIndex = 7;
            this.vLabel5.Text = "Empreinte du certificat";
            this.vLabel5.TextAlign = ContentAlignment.MiddleCenter;
            this.vToolTip.SetToolTip(this.vLabel5, "");
            // 
            // vLabelPinCode
            // 
            this.vLabelPinCode.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.vLabelPinCode.ColorFix = true;
            this.vLabelPinCode.Font = new Font("Microsoft Sans Serif", 24F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.vLabelPinCode.ForeColor = SystemColors.Highlight;
            this.vLabelPinCode.Location = new Point(7, 163);
            this.vLabelPinCode.Name = "vLabelPinCode";
            this.vLabelPinCode.Size = new Size(318, 47);
            this.vLabelPinCode.TabIndex = 6;
            this.vLabelPinCode.Text = "123 456";
            this.vLabelPinCode.TextAlign = ContentAlignment.MiddleCenter;
            this.vToolTip.SetToolTip(this.vLabelPinCode, "");
            // 
            // vLabelURL
            // 
            this.vLabelURL.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.vLabelURL.ColorFix = true;
            this.vLabelURL.Cursor = Cursors.Hand;
            this.vLabelURL.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold | FontStyle.Underline, GraphicsUnit.Point, ((byte)(0)));
            this.vLabelURL.ForeColor = SystemColors.Highlight;
            this.vLabelURL.Location = new Point(4, 113);
            this.vLabelURL.Name = "vLabelURL";
            this.vLabelURL.Size = new Size(328, 30);
            this.vLabelURL.TabIndex = 5;
            this.vLabelURL.Text = "https://service.example/webcatalog";
            this.vLabelURL.TextAlign = ContentAlignment.MiddleCenter;
            this.vToolTip.SetToolTip(this.vLabelURL, "");
            this.vLabelURL.Click += new EventHandler(this.vLabelURL_Click);
            // 
            // vLabel3
            // 
            this.vLabel3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.vLabel3.ColorFix = true;
            this.vLabel3.ForeColor = SystemColors.ControlDarkDark;
            this.vLabel3.Location = new Point(29, 143);
            this.vLabel3.Name = "vLabel3";
            this.vLabel3.Size = new Size(286, 20);
            this.vLabel3.TabIndex = 4;
            this.vLabel3.Text = "Code PIN";
            this.vLabel3.TextAlign = ContentAlignment.MiddleCenter;
            this.vToolTip.SetToolTip(this.vLabel3, "");
            // 
            // vLabel2
            // 
            this.vLabel2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.vLabel2.ColorFix = true;
            this.vLabel2.ForeColor = SystemColors.ControlDarkDark;
            this.vLabel2.Location = new Point(29, 92);
            this.vLabel2.Name = "vLabel2";
            this.vLabel2.Size = new Size(286, 20);
            this.vLabel2.TabIndex = 3;
            this.vLabel2.Text = "URL du service";
            this.vLabel2.TextAlign = ContentAlignment.MiddleCenter;
            this.vToolTip.SetToolTip(this.vLabel2, "");
            // 
            // vLabel1
            // 
            this.vLabel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.vLabel1.Location = new Point(29, 6);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new Size(286, 30);
            this.vLabel1.TabIndex = 2;
            this.vLabel1.Text = "Ou bien rentrez les informations suivantes sur l'application à associer :";
            this.vLabel1.TextAlign = ContentAlignment.MiddleCenter;
            this.vToolTip.SetToolTip(this.vLabel1, "");
            // 
            // AppShowBind
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(341, 523);
            this.Controls.Add(this.vPanel1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "AppShowBind";
            this.Text = "Association";
            this.vToolTip.SetToolTip(this, "");
            this.panel2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.vPanel2.ResumeLayout(false);
            ((ISupportInitialize)(this.pictureBoxQrCode)).EndInit();
            this.vPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
