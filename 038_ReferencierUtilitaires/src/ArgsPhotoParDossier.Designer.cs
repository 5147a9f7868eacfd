namespace Referencier.Utilitaires
{
    partial class ArgsPhotoParDossier
    {
        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private AvControl.FTPConfigurator ftpConfigurator1;
        private MelnoBex.VPanel vPanel1;
        private MelnoBex.VTextBox vNameFiles;
        private MelnoBex.VLabel vLabel1;
        private MelnoBex.VTooltip vTooltip1;
        private LienSGBDM.UIs.FileSchema fileEntcde;
        private MelnoBex.VLabel vLabel3;
        private MelnoBex.VTextBox vTextBox1;
        private MelnoBex.VCheckBox vCheckModif;
        private MelnoBex.VCheckBox vCheckSupp;
        private MelnoBex.VLabel vLabel2;
        private MelnoBex.VTextBox vTextCode;
        private MelnoBex.VCheckBox vCheckNT;
        private MelnoBex.VLabel vLabel4;
        private MelnoBex.AvComboBoxEnum avTypeMedia;

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ArgsPhotoParDossier));
            this.ftpConfigurator1 = new AvControl.FTPConfigurator();
            this.vPanel1 = new MelnoBex.VPanel();
            this.vLabel4 = new MelnoBex.VLabel();
            this.avTypeMedia = new MelnoBex.AvComboBoxEnum();
            this.vCheckNT = new MelnoBex.VCheckBox();
            this.vLabel2 = new MelnoBex.VLabel();
            this.vTextCode = new MelnoBex.VTextBox();
            this.vCheckModif = new MelnoBex.VCheckBox();
            this.vCheckSupp = new MelnoBex.VCheckBox();
            this.vLabel3 = new MelnoBex.VLabel();
            this.vTextBox1 = new MelnoBex.VTextBox();
            this.vNameFiles = new MelnoBex.VTextBox();
            this.vLabel1 = new MelnoBex.VLabel();
            this.fileEntcde = new LienSGBDM.UIs.FileSchema(this.components);
            this.vTooltip1 = new MelnoBex.VTooltip();
            this.vPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ftpConfigurator1
            // 
            this.ftpConfigurator1.BackColor = System.Drawing.SystemColors.Control;
            this.ftpConfigurator1.Location = new System.Drawing.Point(-1, 105);
            this.ftpConfigurator1.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.ftpConfigurator1.Name = "ftpConfigurator1";
            this.ftpConfigurator1.Size = new System.Drawing.Size(537, 177);
            this.ftpConfigurator1.TabIndex = 1;
            this.vTooltip1.SetToolTip(this.ftpConfigurator1, "");
            // 
            // vPanel1
            // 
            this.vPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vPanel1.BackColor = System.Drawing.SystemColors.Control;
            this.vPanel1.Controls.Add(this.vLabel4);
            this.vPanel1.Controls.Add(this.avTypeMedia);
            this.vPanel1.Controls.Add(this.vCheckNT);
            this.vPanel1.Controls.Add(this.vLabel2);
            this.vPanel1.Controls.Add(this.vTextCode);
            this.vPanel1.Controls.Add(this.vCheckModif);
            this.vPanel1.Controls.Add(this.vCheckSupp);
            this.vPanel1.Controls.Add(this.vLabel3);
            this.vPanel1.Controls.Add(this.vTextBox1);
            this.vPanel1.Controls.Add(this.vNameFiles);
            this.vPanel1.Controls.Add(this.vLabel1);
            this.vPanel1.Controls.Add(this.ftpConfigurator1);
            this.vPanel1.Location = new System.Drawing.Point(13, 16);
            this.vPanel1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vPanel1.Name = "vPanel1";
            this.vPanel1.Size = new System.Drawing.Size(913, 543);
            this.vPanel1.TabIndex = 2;
            this.vTooltip1.SetToolTip(this.vPanel1, "");
            // 
            // vLabel4
            // 
            this.vLabel4.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel4.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel4.Location = new System.Drawing.Point(545, 192);
            this.vLabel4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.vLabel4.Name = "vLabel4";
            this.vLabel4.Size = new System.Drawing.Size(241, 20);
            this.vLabel4.TabIndex = 29;
            this.vLabel4.Text = "Type de média photo";
            this.vLabel4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel4, "");
            // 
            // avTypeMedia
            // 
            this.avTypeMedia.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.avTypeMedia.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.avTypeMedia.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.avTypeMedia.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.avTypeMedia.DropDownWidth = 191;
            this.avTypeMedia.Enumeration = "norroZo.Utilitaire.TypeMedia, RepDaemon";
            this.avTypeMedia.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.avTypeMedia.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.avTypeMedia.FormattingEnabled = true;
            this.avTypeMedia.Location = new System.Drawing.Point(547, 215);
            this.avTypeMedia.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.avTypeMedia.Name = "avTypeMedia";
            this.avTypeMedia.Size = new System.Drawing.Size(357, 23);
            this.avTypeMedia.TabIndex = 28;
            this.vTooltip1.SetToolTip(this.avTypeMedia, "");
            // 
            // vCheckNT
            // 
            this.vCheckNT.AutoSize = true;
            this.vCheckNT.BackColor = System.Drawing.SystemColors.Control;
            this.vCheckNT.ImageFromIconPack = null;
            this.vCheckNT.Location = new System.Drawing.Point(547, 161);
            this.vCheckNT.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vCheckNT.Name = "vCheckNT";
            this.vCheckNT.Size = new System.Drawing.Size(223, 20);
            this.vCheckNT.TabIndex = 27;
            this.vCheckNT.Text = "Ne pas re-télécharger les fichiers";
            this.vTooltip1.SetToolTip(this.vCheckNT, "");
            this.vCheckNT.UseVisualStyleBackColor = true;
            // 
            // vLabel2
            // 
            this.vLabel2.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel2.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel2.Location = new System.Drawing.Point(-5, 73);
            this.vLabel2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.vLabel2.Name = "vLabel2";
            this.vLabel2.Size = new System.Drawing.Size(243, 20);
            this.vLabel2.TabIndex = 20;
            this.vLabel2.Text = "Structure code barre";
            this.vLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel2, "");
            // 
            // vTextCode
            // 
            this.vTextCode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vTextCode.ForceColor = false;
            this.vTextCode.Location = new System.Drawing.Point(257, 73);
            this.vTextCode.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vTextCode.Name = "vTextCode";
            this.vTextCode.Size = new System.Drawing.Size(647, 22);
            this.vTextCode.SupportTransparency = false;
            this.vTextCode.TabIndex = 19;
            this.vTextCode.TextInterieur = "";
            this.vTooltip1.SetToolTip(this.vTextCode, "Exemple : ???<codebarre>?*");
            // 
            // vCheckModif
            // 
            this.vCheckModif.AutoSize = true;
            this.vCheckModif.BackColor = System.Drawing.SystemColors.Control;
            this.vCheckModif.ImageFromIconPack = null;
            this.vCheckModif.Location = new System.Drawing.Point(547, 133);
            this.vCheckModif.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vCheckModif.Name = "vCheckModif";
            this.vCheckModif.Size = new System.Drawing.Size(202, 20);
            this.vCheckModif.TabIndex = 18;
            this.vCheckModif.Text = "Modifier les photos existantes";
            this.vTooltip1.SetToolTip(this.vCheckModif, "");
            this.vCheckModif.UseVisualStyleBackColor = true;
            // 
            // vCheckSupp
            // 
            this.vCheckSupp.AutoSize = true;
            this.vCheckSupp.BackColor = System.Drawing.SystemColors.Control;
            this.vCheckSupp.ImageFromIconPack = null;
            this.vCheckSupp.Location = new System.Drawing.Point(547, 105);
            this.vCheckSupp.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vCheckSupp.Name = "vCheckSupp";
            this.vCheckSupp.Size = new System.Drawing.Size(219, 20);
            this.vCheckSupp.TabIndex = 17;
            this.vCheckSupp.Text = "Supprimer les photos du serveur";
            this.vTooltip1.SetToolTip(this.vCheckSupp, "");
            this.vCheckSupp.UseVisualStyleBackColor = true;
            // 
            // vLabel3
            // 
            this.vLabel3.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel3.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel3.Location = new System.Drawing.Point(-4, 41);
            this.vLabel3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.vLabel3.Name = "vLabel3";
            this.vLabel3.Size = new System.Drawing.Size(253, 20);
            this.vLabel3.TabIndex = 16;
            this.vLabel3.Text = "Structure du nom des photos";
            this.vLabel3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel3, "");
            // 
            // vTextBox1
            // 
            this.vTextBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vTextBox1.ForceColor = false;
            this.vTextBox1.Location = new System.Drawing.Point(257, 41);
            this.vTextBox1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vTextBox1.Name = "vTextBox1";
            this.vTextBox1.Size = new System.Drawing.Size(647, 22);
            this.vTextBox1.SupportTransparency = false;
            this.vTextBox1.TabIndex = 15;
            this.vTextBox1.Text = "<Modele>-<Niveau1>-<Niveau2>-<Niveau3>-<Niveau4>*.jpg";
            this.vTextBox1.TextInterieur = "";
            this.vTooltip1.SetToolTip(this.vTextBox1, resources.GetString("vTextBox1.ToolTip"));
            // 
            // vNameFiles
            // 
            this.vNameFiles.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vNameFiles.ForceColor = false;
            this.vNameFiles.Location = new System.Drawing.Point(257, 9);
            this.vNameFiles.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vNameFiles.Name = "vNameFiles";
            this.vNameFiles.Size = new System.Drawing.Size(647, 22);
            this.vNameFiles.SupportTransparency = false;
            this.vNameFiles.TabIndex = 3;
            this.vNameFiles.TextInterieur = "";
            this.vTooltip1.SetToolTip(this.vNameFiles, "Noms des fichiers à importer séparés par un point virgule (Exp FT001*.CSV;FT002*." +
        "CSV)");
            // 
            // vLabel1
            // 
            this.vLabel1.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel1.Location = new System.Drawing.Point(-4, 9);
            this.vLabel1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new System.Drawing.Size(241, 20);
            this.vLabel1.TabIndex = 2;
            this.vLabel1.Text = "Noms des fichiers à importer";
            this.vLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel1, "");
            // 
            // fileEntcde
            // 
            this.fileEntcde.Table = "entcde";
            // 
            // vTooltip1
            // 
            this.vTooltip1.AutoPopDelay = 5000;
            this.vTooltip1.ToolTipTitle = "";
            this.vTooltip1.UseAnimation = true;
            // 
            // ArgsPhotoParDossier
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.vPanel1);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "ArgsPhotoParDossier";
            this.Size = new System.Drawing.Size(943, 578);
            this.vTooltip1.SetToolTip(this, "");
            this.vPanel1.ResumeLayout(false);
            this.vPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
