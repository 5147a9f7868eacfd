using piu_Jaldadex;
using AvForm;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using MelnoBex;
using Listes;
using TemplateObjet;
using Browse;

namespace Jaldadex
{
    partial class ArgsBrilatix
    {
        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private AvForm.VCtrlHotSpot _VCtrlHotSpot1 = null;
        private AvForm.VCtrlHotSpot _VCtrlHotSpot2 = null;

        private CronArgsBrilatix _OptionBrilatix;
        #region DESIGNER

        #region VARIABLES

        private VPanel vPanel1;
        private BrowseColumnHeader browseColumnHeader1;
        private BrowseColumnHeader browseColumnHeader2;
        private MelnoBex.VTooltip vTooltip1;
        private CronDesigner.LocalControls.SendWorkControl sendWorkControl1;
        private BrowseColumnHeader browseColumnHeader3;
        private BrowseColumnHeader browseColumnHeader4;

        private MelnoBex.VLabel vLabel1;

        private AvTextBox.AvRepertoire avRepertoire1;
        private MelnoBex.VCheckBox vAchive;
        private MelnoBex.VCheckBox checkNT;
        private MelnoBex.VCheckBox vSupp;
        private MelnoBex.VTextBox vTextBoxListCode;
        private MelnoBex.VLabel vLabeListe;
        #endregion
        #region INITIALISATION

        /// <summary> 
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region CODE_GENERER_PAR_LE_CONCEPTEUR_DE_COMPOSANTS

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ArgsBrilatix));
            this.browseColumnHeader2 = new Browse.BrowseColumnHeader();
            this.browseColumnHeader1 = new Browse.BrowseColumnHeader();
            this.vPanel1 = new MelnoBex.VPanel();
            this.vSupp = new MelnoBex.VCheckBox();
            this.vAchive = new MelnoBex.VCheckBox();
            this.checkNT = new MelnoBex.VCheckBox();
            this.vLabel1 = new MelnoBex.VLabel();
            this.avRepertoire1 = new AvTextBox.AvRepertoire();
            this.sendWorkControl1 = new CronDesigner.LocalControls.SendWorkControl();
            this.browseColumnHeader3 = new Browse.BrowseColumnHeader();
            this.browseColumnHeader4 = new Browse.BrowseColumnHeader();
            this.vTooltip1 = new MelnoBex.VTooltip();
            this.vLabeListe = new MelnoBex.VLabel();
            this.vTextBoxListCode = new MelnoBex.VTextBox();
            this.vPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // browseColumnHeader2
            // 
            this.browseColumnHeader2.AutoGt = true;
            this.browseColumnHeader2.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader2.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeader2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeader2.IconPackImg = null;
            this.browseColumnHeader2.ImageIndex = 0;
            this.browseColumnHeader2.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeader2.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader2.Width = 90;
            // 
            // browseColumnHeader1
            // 
            this.browseColumnHeader1.AutoGt = true;
            this.browseColumnHeader1.AutoTrie = false;
            this.browseColumnHeader1.ChampSQL = "\'\'";
            this.browseColumnHeader1.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader1.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeader1.ColonneEdit = true;
            this.browseColumnHeader1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeader1.FormatChamp = RepCommon.ColumnCasing.UpperCase;
            this.browseColumnHeader1.IconPackImg = null;
            this.browseColumnHeader1.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeader1.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader1.Width = 120;
            // 
            // vPanel1
            // 
            this.vPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.vPanel1.BackColor = System.Drawing.SystemColors.Control;
            this.vPanel1.Controls.Add(this.vTextBoxListCode);
            this.vPanel1.Controls.Add(this.vLabeListe);
            this.vPanel1.Controls.Add(this.vSupp);
            this.vPanel1.Controls.Add(this.vAchive);
            this.vPanel1.Controls.Add(this.checkNT);
            this.vPanel1.Controls.Add(this.vLabel1);
            this.vPanel1.Controls.Add(this.avRepertoire1);
            this.vPanel1.Controls.Add(this.sendWorkControl1);
            this.vPanel1.Location = new System.Drawing.Point(10, 13);
            this.vPanel1.Name = "vPanel1";
            this.vPanel1.Size = new System.Drawing.Size(767, 681);
            this.vPanel1.TabIndex = 2;
            this.vTooltip1.SetToolTip(this.vPanel1, "");
            // 
            // vSupp
            // 
            this.vSupp.AutoSize = true;
            this.vSupp.ImageFromIconPack = null;
            this.vSupp.Location = new System.Drawing.Point(7, 104);
            this.vSupp.Name = "vSupp";
            this.vSupp.Size = new System.Drawing.Size(206, 17);
            this.vSupp.TabIndex = 50;
            this.vSupp.Text = "Suppression des fichiers sur le serveur";
            this.vTooltip1.SetToolTip(this.vSupp, "Achivage");
            this.vSupp.UseVisualStyleBackColor = true;
            // 
            // vAchive
            // 
            this.vAchive.AutoSize = true;
            this.vAchive.ImageFromIconPack = null;
            this.vAchive.Location = new System.Drawing.Point(7, 81);
            this.vAchive.Name = "vAchive";
            this.vAchive.Size = new System.Drawing.Size(71, 17);
            this.vAchive.TabIndex = 49;
            this.vAchive.Text = "Achivage";
            this.vTooltip1.SetToolTip(this.vAchive, "Achivage");
            this.vAchive.UseVisualStyleBackColor = true;
            // 
            // checkNT
            // 
            this.checkNT.AutoSize = true;
            this.checkNT.ImageFromIconPack = null;
            this.checkNT.Location = new System.Drawing.Point(7, 58);
            this.checkNT.Name = "checkNT";
            this.checkNT.Size = new System.Drawing.Size(180, 17);
            this.checkNT.TabIndex = 48;
            this.checkNT.Text = "Ne pas re-télécharger les fichiers";
            this.vTooltip1.SetToolTip(this.checkNT, "Ne pas re-télécharger les fichiers déjà traités par une exécution de la tâche pré" +
                    "cédant");
            this.checkNT.UseVisualStyleBackColor = true;
            // 
            // vLabel1
            // 
            this.vLabel1.Location = new System.Drawing.Point(4, 9);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new System.Drawing.Size(306, 20);
            this.vLabel1.TabIndex = 29;
            this.vLabel1.Text = "Dossier d\'exportation";
            this.vTooltip1.SetToolTip(this.vLabel1, "");
            // 
            // avRepertoire1
            // 
            this.avRepertoire1.BackColor = System.Drawing.SystemColors.Control;
            this.avRepertoire1.Location = new System.Drawing.Point(4, 32);
            this.avRepertoire1.Name = "avRepertoire1";
            this.avRepertoire1.Repertoire = "";
            this.avRepertoire1.Size = new System.Drawing.Size(306, 20);
            this.avRepertoire1.TabIndex = 28;
            this.vTooltip1.SetToolTip(this.avRepertoire1, "");
            // 
            // sendWorkControl1
            // 
            this.sendWorkControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sendWorkControl1.AutoName = true;
            this.sendWorkControl1.BackColor = System.Drawing.SystemColors.Control;
            this.sendWorkControl1.Destinataires = "";
            this.sendWorkControl1.EMail = "";
            this.sendWorkControl1.Filename = "Automatique";
            this.sendWorkControl1.FilePath = "";
            this.sendWorkControl1.ForceEtatCompression = false;
            this.sendWorkControl1.Location = new System.Drawing.Point(316, 0);
            this.sendWorkControl1.MinimumSize = new System.Drawing.Size(398, 649);
            this.sendWorkControl1.Name = "sendWorkControl1";
            this.sendWorkControl1.SaisieFilename = false;
            this.sendWorkControl1.SelectedMethod = RepGestionBase.Utilitaire.TacheCron.SendWorkMethods.Ftp;
            this.sendWorkControl1.Size = new System.Drawing.Size(451, 649);
            this.sendWorkControl1.Subject = "";
            this.sendWorkControl1.TabIndex = 27;
            this.vTooltip1.SetToolTip(this.sendWorkControl1, "");
            // 
            // browseColumnHeader3
            // 
            this.browseColumnHeader3.AutoGt = true;
            this.browseColumnHeader3.ChampSQL = "t.Nom";
            this.browseColumnHeader3.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader3.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeader3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeader3.IconPackImg = null;
            this.browseColumnHeader3.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeader3.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader3.Width = 134;
            // 
            // browseColumnHeader4
            // 
            this.browseColumnHeader4.AutoGt = true;
            this.browseColumnHeader4.ChampSQL = "\'\'";
            this.browseColumnHeader4.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader4.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeader4.ColonneEdit = true;
            this.browseColumnHeader4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader4.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeader4.FormatChamp = RepCommon.ColumnCasing.UpperCase;
            this.browseColumnHeader4.IconPackImg = null;
            this.browseColumnHeader4.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeader4.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader4.Width = 146;
            // 
            // vTooltip1
            // 
            this.vTooltip1.AutoPopDelay = 5000;
            this.vTooltip1.ToolTipTitle = "";
            this.vTooltip1.UseAnimation = true;
            // 
            // vLabeListe
            // 
            this.vLabeListe.Location = new System.Drawing.Point(4, 142);
            this.vLabeListe.Name = "vLabeListe";
            this.vLabeListe.Size = new System.Drawing.Size(306, 59);
            this.vLabeListe.TabIndex = 51;
            this.vLabeListe.Text = resources.GetString("vLabeListe.Text");
            this.vTooltip1.SetToolTip(this.vLabeListe, "");
            // 
            // vTextBoxListCode
            // 
            this.vTextBoxListCode.Location = new System.Drawing.Point(4, 204);
            this.vTextBoxListCode.Name = "vTextBoxListCode";
            this.vTextBoxListCode.Size = new System.Drawing.Size(303, 20);
            this.vTextBoxListCode.TabIndex = 52;
            this.vTooltip1.SetToolTip(this.vTextBoxListCode, "");
            // 
            // ArgsBrilatix
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.vPanel1);
            this.Name = "ArgsBrilatix";
            this.Size = new System.Drawing.Size(789, 700);
            this.vTooltip1.SetToolTip(this, "");
            this.vPanel1.ResumeLayout(false);
            this.vPanel1.PerformLayout();
            this.ResumeLayout(false);

        }



        #endregion
        #endregion
        #endregion
    }
}
