#pragma warning disable 109
using MelnoBex;
using AvControl;

namespace CronDesigner.LocalControls
{
    public partial class SendWorkControl
    {
        System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SendWorkControl));
            vGroupBoxFile = new VGroupBox();
            vLabel3 = new VLabel();
            vTextBoxPath = new VTextBox();
            vGroupBox1 = new VGroupBox();
            vCompresser = new VCheckBox();
            avComboBoxEnum1 = new AvComboBoxEnum();
            vLabel2 = new VLabel();
            vTextBoxFileName = new VTextBox();
            vLabel1 = new VLabel();
            vExplainations1 = new MelnoBex.Templates.VExplainations();
            vGroupBoxEmail = new VGroupBox();
            vButtonCheck = new VButton();
            vTextAdressEmetteur = new VTextBox();
            vLabel7 = new VLabel();
            vCheckBoxSSL = new VCheckBox();
            vTextBoxPass = new VTextBox();
            vTextBoxUser = new VTextBox();
            vTextBoxHost = new VTextBox();
            vLabel4 = new VLabel();
            vLabel5 = new VLabel();
            vLabel6 = new VLabel();
            vTextBoxMailSubject = new VTextBox();
            vLabelMailSubject = new VLabel();
            vTextBoxEM = new VTextBox();
            vLabelMailAddr = new VLabel();
            vPanel1 = new VPanel();
            vPanel2 = new VPanel();
            vPanel3 = new VPanel();
            vPanel4 = new VPanel();
            vGroupBoxIMsg = new VGroupBox();
            iMailDestinataires1 = new IMailDestinataires();
            ftpConfigurator1 = new AvControl.FTPConfigurator();
            vGroupBoxFile.SuspendLayout();
            vGroupBox1.SuspendLayout();
            vGroupBoxEmail.SuspendLayout();
            vGroupBoxIMsg.SuspendLayout();
            SuspendLayout();
            // 
            // vGroupBoxFile
            // 
            vGroupBoxFile.BackColor = System.Drawing.SystemColors.Control;
            vGroupBoxFile.Controls.Add(vLabel3);
            vGroupBoxFile.Controls.Add(vTextBoxPath);
            vGroupBoxFile.Dock = System.Windows.Forms.DockStyle.Top;
            vGroupBoxFile.Location = new System.Drawing.Point(0, 661);
            vGroupBoxFile.Margin = new System.Windows.Forms.Padding(4);
            vGroupBoxFile.Name = "vGroupBoxFile";
            vGroupBoxFile.Padding = new System.Windows.Forms.Padding(4);
            vGroupBoxFile.Size = new System.Drawing.Size(533, 90);
            vGroupBoxFile.TabIndex = 6;
            vGroupBoxFile.TabStop = false;
            vGroupBoxFile.Text = "Sauvegarde en local sur le serveur ou téléchargement";
            // 
            // vLabel3
            // 
            vLabel3.AutoSize = true;
            vLabel3.BackColor = System.Drawing.SystemColors.Control;
            vLabel3.ForeColor = System.Drawing.SystemColors.WindowText;
            vLabel3.Location = new System.Drawing.Point(20, 30);
            vLabel3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            vLabel3.Name = "vLabel3";
            vLabel3.Size = new System.Drawing.Size(58, 16);
            vLabel3.TabIndex = 0;
            vLabel3.Text = "C&hemin :";
            // 
            // vTextBoxPath
            // 
            vTextBoxPath.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            vTextBoxPath.ForceColor = false;
            vTextBoxPath.Location = new System.Drawing.Point(24, 50);
            vTextBoxPath.Margin = new System.Windows.Forms.Padding(4);
            vTextBoxPath.Name = "vTextBoxPath";
            vTextBoxPath.Size = new System.Drawing.Size(482, 22);
            vTextBoxPath.SupportTransparency = false;
            vTextBoxPath.TabIndex = 1;
            vTextBoxPath.TextInterieur = "";
            // 
            // vGroupBox1
            // 
            vGroupBox1.BackColor = System.Drawing.SystemColors.Control;
            vGroupBox1.Controls.Add(vCompresser);
            vGroupBox1.Controls.Add(avComboBoxEnum1);
            vGroupBox1.Controls.Add(vLabel2);
            vGroupBox1.Controls.Add(vTextBoxFileName);
            vGroupBox1.Controls.Add(vLabel1);
            vGroupBox1.Controls.Add(vExplainations1);
            vGroupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            vGroupBox1.Location = new System.Drawing.Point(0, 0);
            vGroupBox1.Margin = new System.Windows.Forms.Padding(4);
            vGroupBox1.Name = "vGroupBox1";
            vGroupBox1.Padding = new System.Windows.Forms.Padding(4);
            vGroupBox1.Size = new System.Drawing.Size(533, 218);
            vGroupBox1.TabIndex = 0;
            vGroupBox1.TabStop = false;
            vGroupBox1.Text = "Paramètrage : Envoi , stockage du résultat et téléchargement";
            // 
            // vCompresser
            // 
            vCompresser.AutoSize = true;
            vCompresser.BackColor = System.Drawing.SystemColors.Control;
            vCompresser.Enabled = false;
            vCompresser.ImageFromIconPack = null;
            vCompresser.Location = new System.Drawing.Point(217, 190);
            vCompresser.Margin = new System.Windows.Forms.Padding(4);
            vCompresser.Name = "vCompresser";
            vCompresser.Size = new System.Drawing.Size(172, 20);
            vCompresser.TabIndex = 5;
            vCompresser.Text = "&Compresser les fichiers  ";
            vCompresser.UseVisualStyleBackColor = true;
            // 
            // avComboBoxEnum1
            // 
            avComboBoxEnum1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            avComboBoxEnum1.BackColor_ligne1 = System.Drawing.Color.FromArgb(220, 232, 255);
            avComboBoxEnum1.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            avComboBoxEnum1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            avComboBoxEnum1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            avComboBoxEnum1.DropDownWidth = 299;
            avComboBoxEnum1.Enumeration = "RepGestionBase.Utilitaire.TacheCron.SendWorkMethods, RepDaemon";
            avComboBoxEnum1.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            avComboBoxEnum1.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            avComboBoxEnum1.FormattingEnabled = true;
            avComboBoxEnum1.Location = new System.Drawing.Point(217, 156);
            avComboBoxEnum1.Margin = new System.Windows.Forms.Padding(4);
            avComboBoxEnum1.Name = "avComboBoxEnum1";
            avComboBoxEnum1.Size = new System.Drawing.Size(306, 23);
            avComboBoxEnum1.TabIndex = 4;
            avComboBoxEnum1.SelectedIndexChanged += avComboBoxEnum1_SelectedIndexChanged;
            // 
            // vLabel2
            // 
            vLabel2.AutoSize = true;
            vLabel2.BackColor = System.Drawing.SystemColors.Control;
            vLabel2.ForeColor = System.Drawing.SystemColors.WindowText;
            vLabel2.Location = new System.Drawing.Point(20, 160);
            vLabel2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            vLabel2.Name = "vLabel2";
            vLabel2.Size = new System.Drawing.Size(164, 16);
            vLabel2.TabIndex = 3;
            vLabel2.Text = "Méthode de sau&vegarde : ";
            // 
            // vTextBoxFileName
            // 
            vTextBoxFileName.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            vTextBoxFileName.ForceColor = false;
            vTextBoxFileName.Location = new System.Drawing.Point(136, 32);
            vTextBoxFileName.Margin = new System.Windows.Forms.Padding(4);
            vTextBoxFileName.Name = "vTextBoxFileName";
            vTextBoxFileName.Size = new System.Drawing.Size(387, 22);
            vTextBoxFileName.SupportTransparency = false;
            vTextBoxFileName.TabIndex = 1;
            vTextBoxFileName.TextInterieur = "";
            // 
            // vLabel1
            // 
            vLabel1.AutoSize = true;
            vLabel1.BackColor = System.Drawing.SystemColors.Control;
            vLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
            vLabel1.Location = new System.Drawing.Point(20, 36);
            vLabel1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            vLabel1.Name = "vLabel1";
            vLabel1.Size = new System.Drawing.Size(98, 16);
            vLabel1.TabIndex = 0;
            vLabel1.Text = "Nom d&u fichier :";
            // 
            // vExplainations1
            // 
            vExplainations1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            vExplainations1.BackColor = System.Drawing.SystemColors.Control;
            vExplainations1.ColorFix = true;
            vExplainations1.ForeColor = System.Drawing.SystemColors.Highlight;
            vExplainations1.Image = null;
            vExplainations1.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            vExplainations1.Location = new System.Drawing.Point(24, 60);
            vExplainations1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            vExplainations1.Name = "vExplainations1";
            vExplainations1.Size = new System.Drawing.Size(501, 92);
            vExplainations1.TabIndex = 2;
            vExplainations1.Text = resources.GetString("vExplainations1.Text");
            vExplainations1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vGroupBoxEmail
            // 
            vGroupBoxEmail.BackColor = System.Drawing.SystemColors.Control;
            vGroupBoxEmail.Controls.Add(vButtonCheck);
            vGroupBoxEmail.Controls.Add(vTextAdressEmetteur);
            vGroupBoxEmail.Controls.Add(vLabel7);
            vGroupBoxEmail.Controls.Add(vCheckBoxSSL);
            vGroupBoxEmail.Controls.Add(vTextBoxPass);
            vGroupBoxEmail.Controls.Add(vTextBoxUser);
            vGroupBoxEmail.Controls.Add(vTextBoxHost);
            vGroupBoxEmail.Controls.Add(vLabel4);
            vGroupBoxEmail.Controls.Add(vLabel5);
            vGroupBoxEmail.Controls.Add(vLabel6);
            vGroupBoxEmail.Controls.Add(vTextBoxMailSubject);
            vGroupBoxEmail.Controls.Add(vLabelMailSubject);
            vGroupBoxEmail.Controls.Add(vTextBoxEM);
            vGroupBoxEmail.Controls.Add(vLabelMailAddr);
            vGroupBoxEmail.Dock = System.Windows.Forms.DockStyle.Top;
            vGroupBoxEmail.Location = new System.Drawing.Point(0, 230);
            vGroupBoxEmail.Margin = new System.Windows.Forms.Padding(4);
            vGroupBoxEmail.Name = "vGroupBoxEmail";
            vGroupBoxEmail.Padding = new System.Windows.Forms.Padding(4);
            vGroupBoxEmail.Size = new System.Drawing.Size(533, 222);
            vGroupBoxEmail.TabIndex = 2;
            vGroupBoxEmail.TabStop = false;
            vGroupBoxEmail.Text = "Adresse email d'envoi ou de récupération";
            // 
            // vButtonCheck
            // 
            vButtonCheck.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            vButtonCheck.IconSize = 32;
            vButtonCheck.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            vButtonCheck.ImageFromIconPack = "regarder16";
            vButtonCheck.Location = new System.Drawing.Point(349, 121);
            vButtonCheck.Margin = new System.Windows.Forms.Padding(4);
            vButtonCheck.MultiLineLabel = true;
            vButtonCheck.Name = "vButtonCheck";
            vButtonCheck.Size = new System.Drawing.Size(171, 25);
            vButtonCheck.TabIndex = 23;
            vButtonCheck.Text = "&Vérifier";
            vButtonCheck.UseVisualStyleBackColor = true;
            vButtonCheck.Click += vButtonCheck_Click;
            // 
            // vTextAdressEmetteur
            // 
            vTextAdressEmetteur.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            vTextAdressEmetteur.ForceColor = false;
            vTextAdressEmetteur.Location = new System.Drawing.Point(164, 187);
            vTextAdressEmetteur.Margin = new System.Windows.Forms.Padding(4);
            vTextAdressEmetteur.Name = "vTextAdressEmetteur";
            vTextAdressEmetteur.Size = new System.Drawing.Size(354, 22);
            vTextAdressEmetteur.SupportTransparency = false;
            vTextAdressEmetteur.TabIndex = 22;
            vTextAdressEmetteur.TextInterieur = "";
            // 
            // vLabel7
            // 
            vLabel7.BackColor = System.Drawing.SystemColors.Control;
            vLabel7.Location = new System.Drawing.Point(8, 187);
            vLabel7.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            vLabel7.Name = "vLabel7";
            vLabel7.Size = new System.Drawing.Size(148, 25);
            vLabel7.TabIndex = 21;
            vLabel7.Text = "Adresse émetteur";
            vLabel7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // vCheckBoxSSL
            // 
            vCheckBoxSSL.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            vCheckBoxSSL.BackColor = System.Drawing.SystemColors.Control;
            vCheckBoxSSL.ImageFromIconPack = null;
            vCheckBoxSSL.Location = new System.Drawing.Point(349, 156);
            vCheckBoxSSL.Margin = new System.Windows.Forms.Padding(4);
            vCheckBoxSSL.Name = "vCheckBoxSSL";
            vCheckBoxSSL.Size = new System.Drawing.Size(171, 23);
            vCheckBoxSSL.TabIndex = 19;
            vCheckBoxSSL.Text = "Start SSL";
            vCheckBoxSSL.UseVisualStyleBackColor = true;
            // 
            // vTextBoxPass
            // 
            vTextBoxPass.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            vTextBoxPass.ForceColor = false;
            vTextBoxPass.Location = new System.Drawing.Point(164, 155);
            vTextBoxPass.Margin = new System.Windows.Forms.Padding(4);
            vTextBoxPass.Name = "vTextBoxPass";
            vTextBoxPass.Size = new System.Drawing.Size(174, 22);
            vTextBoxPass.SupportTransparency = false;
            vTextBoxPass.TabIndex = 18;
            vTextBoxPass.TextInterieur = "";
            vTextBoxPass.UseSystemPasswordChar = true;
            // 
            // vTextBoxUser
            // 
            vTextBoxUser.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            vTextBoxUser.ForceColor = false;
            vTextBoxUser.Location = new System.Drawing.Point(164, 121);
            vTextBoxUser.Margin = new System.Windows.Forms.Padding(4);
            vTextBoxUser.Name = "vTextBoxUser";
            vTextBoxUser.Size = new System.Drawing.Size(174, 22);
            vTextBoxUser.SupportTransparency = false;
            vTextBoxUser.TabIndex = 16;
            vTextBoxUser.TextInterieur = "";
            // 
            // vTextBoxHost
            // 
            vTextBoxHost.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            vTextBoxHost.ForceColor = false;
            vTextBoxHost.Location = new System.Drawing.Point(164, 89);
            vTextBoxHost.Margin = new System.Windows.Forms.Padding(4);
            vTextBoxHost.Name = "vTextBoxHost";
            vTextBoxHost.Size = new System.Drawing.Size(353, 22);
            vTextBoxHost.SupportTransparency = false;
            vTextBoxHost.TabIndex = 14;
            vTextBoxHost.TextInterieur = "";
            // 
            // vLabel4
            // 
            vLabel4.BackColor = System.Drawing.SystemColors.Control;
            vLabel4.ForeColor = System.Drawing.SystemColors.WindowText;
            vLabel4.Location = new System.Drawing.Point(32, 156);
            vLabel4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            vLabel4.Name = "vLabel4";
            vLabel4.Size = new System.Drawing.Size(124, 21);
            vLabel4.TabIndex = 17;
            vLabel4.Text = "&Mot de passe";
            vLabel4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // vLabel5
            // 
            vLabel5.BackColor = System.Drawing.SystemColors.Control;
            vLabel5.ForeColor = System.Drawing.SystemColors.WindowText;
            vLabel5.Location = new System.Drawing.Point(16, 119);
            vLabel5.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            vLabel5.Name = "vLabel5";
            vLabel5.Size = new System.Drawing.Size(140, 25);
            vLabel5.TabIndex = 15;
            vLabel5.Text = "&Nom d'utilisateur";
            vLabel5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // vLabel6
            // 
            vLabel6.BackColor = System.Drawing.SystemColors.Control;
            vLabel6.ForeColor = System.Drawing.SystemColors.WindowText;
            vLabel6.Location = new System.Drawing.Point(4, 87);
            vLabel6.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            vLabel6.Name = "vLabel6";
            vLabel6.Size = new System.Drawing.Size(152, 25);
            vLabel6.TabIndex = 13;
            vLabel6.Text = "&Adresse de serveur";
            vLabel6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // vTextBoxMailSubject
            // 
            vTextBoxMailSubject.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            vTextBoxMailSubject.ForceColor = false;
            vTextBoxMailSubject.Location = new System.Drawing.Point(164, 57);
            vTextBoxMailSubject.Margin = new System.Windows.Forms.Padding(4);
            vTextBoxMailSubject.Name = "vTextBoxMailSubject";
            vTextBoxMailSubject.Size = new System.Drawing.Size(354, 22);
            vTextBoxMailSubject.SupportTransparency = false;
            vTextBoxMailSubject.TabIndex = 3;
            vTextBoxMailSubject.TextInterieur = "";
            // 
            // vLabelMailSubject
            // 
            vLabelMailSubject.AutoSize = true;
            vLabelMailSubject.BackColor = System.Drawing.SystemColors.Control;
            vLabelMailSubject.Location = new System.Drawing.Point(31, 60);
            vLabelMailSubject.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            vLabelMailSubject.Name = "vLabelMailSubject";
            vLabelMailSubject.Size = new System.Drawing.Size(118, 16);
            vLabelMailSubject.TabIndex = 2;
            vLabelMailSubject.Text = " Sujet du message";
            vLabelMailSubject.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // vTextBoxEM
            // 
            vTextBoxEM.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            vTextBoxEM.ForceColor = false;
            vTextBoxEM.Location = new System.Drawing.Point(164, 23);
            vTextBoxEM.Margin = new System.Windows.Forms.Padding(4);
            vTextBoxEM.Name = "vTextBoxEM";
            vTextBoxEM.Size = new System.Drawing.Size(354, 22);
            vTextBoxEM.SupportTransparency = false;
            vTextBoxEM.TabIndex = 1;
            vTextBoxEM.TextInterieur = "";
            vTextBoxEM.Validated += vTextBox1_Validated;
            // 
            // vLabelMailAddr
            // 
            vLabelMailAddr.BackColor = System.Drawing.SystemColors.Control;
            vLabelMailAddr.ForeColor = System.Drawing.SystemColors.WindowText;
            vLabelMailAddr.Location = new System.Drawing.Point(4, 27);
            vLabelMailAddr.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            vLabelMailAddr.Name = "vLabelMailAddr";
            vLabelMailAddr.Size = new System.Drawing.Size(152, 21);
            vLabelMailAddr.TabIndex = 0;
            vLabelMailAddr.Text = "&Adresse destinataire";
            vLabelMailAddr.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // vPanel1
            // 
            vPanel1.BackColor = System.Drawing.SystemColors.Control;
            vPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            vPanel1.Location = new System.Drawing.Point(0, 649);
            vPanel1.Margin = new System.Windows.Forms.Padding(4);
            vPanel1.Name = "vPanel1";
            vPanel1.Size = new System.Drawing.Size(533, 12);
            vPanel1.TabIndex = 7;
            // 
            // vPanel2
            // 
            vPanel2.BackColor = System.Drawing.SystemColors.Control;
            vPanel2.Dock = System.Windows.Forms.DockStyle.Top;
            vPanel2.Location = new System.Drawing.Point(0, 218);
            vPanel2.Margin = new System.Windows.Forms.Padding(4);
            vPanel2.Name = "vPanel2";
            vPanel2.Size = new System.Drawing.Size(533, 12);
            vPanel2.TabIndex = 1;
            // 
            // vPanel3
            // 
            vPanel3.BackColor = System.Drawing.SystemColors.Control;
            vPanel3.Dock = System.Windows.Forms.DockStyle.Top;
            vPanel3.Location = new System.Drawing.Point(0, 452);
            vPanel3.Margin = new System.Windows.Forms.Padding(4);
            vPanel3.Name = "vPanel3";
            vPanel3.Size = new System.Drawing.Size(533, 12);
            vPanel3.TabIndex = 3;
            // 
            // vPanel4
            // 
            vPanel4.BackColor = System.Drawing.SystemColors.Control;
            vPanel4.Dock = System.Windows.Forms.DockStyle.Top;
            vPanel4.Location = new System.Drawing.Point(0, 751);
            vPanel4.Margin = new System.Windows.Forms.Padding(4);
            vPanel4.Name = "vPanel4";
            vPanel4.Size = new System.Drawing.Size(533, 12);
            vPanel4.TabIndex = 8;
            // 
            // vGroupBoxIMsg
            // 
            vGroupBoxIMsg.BackColor = System.Drawing.SystemColors.Control;
            vGroupBoxIMsg.Controls.Add(iMailDestinataires1);
            vGroupBoxIMsg.Dock = System.Windows.Forms.DockStyle.Top;
            vGroupBoxIMsg.Location = new System.Drawing.Point(0, 763);
            vGroupBoxIMsg.Margin = new System.Windows.Forms.Padding(4);
            vGroupBoxIMsg.Name = "vGroupBoxIMsg";
            vGroupBoxIMsg.Padding = new System.Windows.Forms.Padding(4);
            vGroupBoxIMsg.Size = new System.Drawing.Size(533, 156);
            vGroupBoxIMsg.TabIndex = 9;
            vGroupBoxIMsg.TabStop = false;
            vGroupBoxIMsg.Text = "Envoi par messagerie interne";
            // 
            // iMailDestinataires1
            // 
            iMailDestinataires1.BackColor = System.Drawing.SystemColors.Control;
            iMailDestinataires1.Dock = System.Windows.Forms.DockStyle.Fill;
            iMailDestinataires1.Location = new System.Drawing.Point(4, 19);
            iMailDestinataires1.Margin = new System.Windows.Forms.Padding(4);
            iMailDestinataires1.MinimumSize = new System.Drawing.Size(523, 133);
            iMailDestinataires1.Name = "iMailDestinataires1";
            iMailDestinataires1.Size = new System.Drawing.Size(525, 133);
            iMailDestinataires1.TabIndex = 0;
            // 
            // ftpConfigurator1
            // 
            ftpConfigurator1.BackColor = System.Drawing.SystemColors.Control;
            ftpConfigurator1.Dock = System.Windows.Forms.DockStyle.Top;
            ftpConfigurator1.Location = new System.Drawing.Point(0, 464);
            ftpConfigurator1.Margin = new System.Windows.Forms.Padding(5);
            ftpConfigurator1.Name = "ftpConfigurator1";
            ftpConfigurator1.Size = new System.Drawing.Size(533, 185);
            ftpConfigurator1.TabIndex = 5;
            // 
            // SendWorkControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.SystemColors.Control;
            Controls.Add(vGroupBoxIMsg);
            Controls.Add(vPanel4);
            Controls.Add(vGroupBoxFile);
            Controls.Add(vPanel1);
            Controls.Add(ftpConfigurator1);
            Controls.Add(vPanel3);
            Controls.Add(vGroupBoxEmail);
            Controls.Add(vPanel2);
            Controls.Add(vGroupBox1);
            Margin = new System.Windows.Forms.Padding(4);
            MinimumSize = new System.Drawing.Size(531, 417);
            Name = "SendWorkControl";
            Size = new System.Drawing.Size(533, 799);
            vGroupBoxFile.ResumeLayout(false);
            vGroupBoxFile.PerformLayout();
            vGroupBox1.ResumeLayout(false);
            vGroupBox1.PerformLayout();
            vGroupBoxEmail.ResumeLayout(false);
            vGroupBoxEmail.PerformLayout();
            vGroupBoxIMsg.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
        private AvControl.FTPConfigurator ftpConfigurator1;
        private VGroupBox vGroupBoxFile;
        private VLabel vLabel3;
        private VTextBox vTextBoxPath;
        private VGroupBox vGroupBox1;
        private AvComboBoxEnum avComboBoxEnum1;
        private VLabel vLabel2;
        private VTextBox vTextBoxFileName;
        private VLabel vLabel1;
        private MelnoBex.Templates.VExplainations vExplainations1;
        private VGroupBox vGroupBoxEmail;
        private VLabel vLabelMailAddr;
        private VTextBox vTextBoxEM;
        private VPanel vPanel1;
        private VPanel vPanel2;
        private VPanel vPanel3;
        private VPanel vPanel4;
        private VGroupBox vGroupBoxIMsg;
        private VCheckBox vCompresser;
        private IMailDestinataires iMailDestinataires1;
        private VTextBox vTextBoxMailSubject;
        private VLabel vLabelMailSubject;
        private VTextBox vTextAdressEmetteur;
        private VLabel vLabel7;
        private VCheckBox vCheckBoxSSL;
        private VTextBox vTextBoxPass;
        private VTextBox vTextBoxUser;
        private VTextBox vTextBoxHost;
        private VLabel vLabel4;
        private VLabel vLabel5;
        private VLabel vLabel6;
        private VButton vButtonCheck;
    }
}
