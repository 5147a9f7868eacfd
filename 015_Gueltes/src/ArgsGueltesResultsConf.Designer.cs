namespace Gueltes {
    public partial class ArgsGueltesResultsConf {

        /// <summary>
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent() {
            panel1 = new MelnoBex.VPanel();
            cronReportConfig1 = new CronDesigner.LocalControls.CronReportConfig();
            vGroupBox1 = new MelnoBex.VGroupBox();
            vCheckBoxSeparate = new MelnoBex.VCheckBox();
            vCheckBoxDetail = new MelnoBex.VCheckBox();
            vCheckBoxMag = new MelnoBex.VCheckBox();
            vExplainations1 = new MelnoBex.Templates.VExplainations();
            vTooltip1 = new MelnoBex.VTooltip();
            panel1.SuspendLayout();
            vGroupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.BackColor = System.Drawing.SystemColors.Control;
            panel1.Controls.Add(cronReportConfig1);
            panel1.Controls.Add(vGroupBox1);
            panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            panel1.Location = new System.Drawing.Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(775, 550);
            panel1.TabIndex = 3;
            vTooltip1.SetToolTip(panel1, "");
            // 
            // cronReportConfig1
            // 
            cronReportConfig1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            cronReportConfig1.BackColor = System.Drawing.SystemColors.Control;
            cronReportConfig1.Filename = "";
            cronReportConfig1.Location = new System.Drawing.Point(312, 3);
            cronReportConfig1.MinimumSize = new System.Drawing.Size(460, 503);
            cronReportConfig1.Name = "cronReportConfig1";
            cronReportConfig1.ReportFilterActived = true;
            cronReportConfig1.ReportFormatage = true;
            cronReportConfig1.SaisieFilename = false;
            cronReportConfig1.Size = new System.Drawing.Size(460, 614);
            cronReportConfig1.TabIndex = 0;
            vTooltip1.SetToolTip(cronReportConfig1, "");
            // 
            // vGroupBox1
            // 
            vGroupBox1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            vGroupBox1.BackColor = System.Drawing.SystemColors.Control;
            vGroupBox1.Controls.Add(vCheckBoxSeparate);
            vGroupBox1.Controls.Add(vCheckBoxDetail);
            vGroupBox1.Controls.Add(vCheckBoxMag);
            vGroupBox1.Controls.Add(vExplainations1);
            vGroupBox1.Location = new System.Drawing.Point(3, 3);
            vGroupBox1.Name = "vGroupBox1";
            vGroupBox1.Size = new System.Drawing.Size(302, 544);
            vGroupBox1.TabIndex = 0;
            vGroupBox1.TabStop = false;
            vGroupBox1.Text = "Paramètre des résultats";
            vTooltip1.SetToolTip(vGroupBox1, "");
            // 
            // vCheckBoxSeparate
            // 
            vCheckBoxSeparate.AutoSize = true;
            vCheckBoxSeparate.BackColor = System.Drawing.SystemColors.Control;
            vCheckBoxSeparate.ImageFromIconPack = null;
            vCheckBoxSeparate.Location = new System.Drawing.Point(19, 156);
            vCheckBoxSeparate.Name = "vCheckBoxSeparate";
            vCheckBoxSeparate.Size = new System.Drawing.Size(253, 17);
            vCheckBoxSeparate.TabIndex = 9;
            vCheckBoxSeparate.Text = "Séparer les résultats pour distribution individuelle";
            vTooltip1.SetToolTip(vCheckBoxSeparate, "");
            vCheckBoxSeparate.UseVisualStyleBackColor = true;
            // 
            // vCheckBoxDetail
            // 
            vCheckBoxDetail.AutoSize = true;
            vCheckBoxDetail.BackColor = System.Drawing.SystemColors.Control;
            vCheckBoxDetail.Checked = true;
            vCheckBoxDetail.CheckState = System.Windows.Forms.CheckState.Checked;
            vCheckBoxDetail.ImageFromIconPack = null;
            vCheckBoxDetail.Location = new System.Drawing.Point(19, 110);
            vCheckBoxDetail.Name = "vCheckBoxDetail";
            vCheckBoxDetail.Size = new System.Drawing.Size(111, 17);
            vCheckBoxDetail.TabIndex = 8;
            vCheckBoxDetail.Text = "Résultats détaillés";
            vTooltip1.SetToolTip(vCheckBoxDetail, "");
            vCheckBoxDetail.UseVisualStyleBackColor = true;
            // 
            // vCheckBoxMag
            // 
            vCheckBoxMag.AutoSize = true;
            vCheckBoxMag.BackColor = System.Drawing.SystemColors.Control;
            vCheckBoxMag.ImageFromIconPack = null;
            vCheckBoxMag.Location = new System.Drawing.Point(19, 133);
            vCheckBoxMag.Name = "vCheckBoxMag";
            vCheckBoxMag.Size = new System.Drawing.Size(245, 17);
            vCheckBoxMag.TabIndex = 7;
            vCheckBoxMag.Text = "Résultats par magasin plutôt que par vendeurs";
            vTooltip1.SetToolTip(vCheckBoxMag, "");
            vCheckBoxMag.UseVisualStyleBackColor = true;
            // 
            // vExplainations1
            // 
            vExplainations1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            vExplainations1.BackColor = System.Drawing.SystemColors.Control;
            vExplainations1.ColorFix = true;
            vExplainations1.ForeColor = System.Drawing.SystemColors.Highlight;
            vExplainations1.Image = null;
            vExplainations1.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            vExplainations1.Location = new System.Drawing.Point(6, 27);
            vExplainations1.Name = "vExplainations1";
            vExplainations1.Size = new System.Drawing.Size(258, 62);
            vExplainations1.TabIndex = 6;
            vExplainations1.Text = "Choisissez les options d'édition des résultats du plan d'intéressement et utilisez les filtres ci-contre pour choisir les plans de gueltes dont il faut calculer le résultat...";
            vExplainations1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            vTooltip1.SetToolTip(vExplainations1, "");

            // 
            // vTooltip1
            // 
            vTooltip1.AutoPopDelay = 5000;
            vTooltip1.ToolTipTitle = "";
            // 
            // ArgsGueltesResultsConf
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.SystemColors.Control;
            Controls.Add(panel1);
            MinimumSize = new System.Drawing.Size(775, 550);
            Name = "ArgsGueltesResultsConf";
            Size = new System.Drawing.Size(775, 550);
            vTooltip1.SetToolTip(this, "");
            panel1.ResumeLayout(false);
            vGroupBox1.ResumeLayout(false);
            vGroupBox1.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        private MelnoBex.VPanel panel1;
        private MelnoBex.VGroupBox vGroupBox1;
        private MelnoBex.VTooltip vTooltip1;
        private CronDesigner.LocalControls.CronReportConfig cronReportConfig1;
        private MelnoBex.VCheckBox vCheckBoxSeparate;
        private MelnoBex.VCheckBox vCheckBoxDetail;
        private MelnoBex.VCheckBox vCheckBoxMag;
        private MelnoBex.Templates.VExplainations vExplainations1;
    }
}
