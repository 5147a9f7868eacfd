namespace Gueltes {
    public partial class ChoixResultat {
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
            vExplainations1 = new MelnoBex.Templates.VExplainations();
            vButtonTemplateOK = new MelnoBex.Templates.VButtonTemplate();
            vButtonTemplateCancel = new MelnoBex.Templates.VButtonTemplate();
            vCheckBoxMag = new MelnoBex.VCheckBox();
            vCheckBoxDetail = new MelnoBex.VCheckBox();
            vCheckBoxSeparate = new MelnoBex.VCheckBox();
            SuspendLayout();
            // 
            // vExplainations1
            // 
            vExplainations1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            vExplainations1.BackColor = System.Drawing.SystemColors.Control;
            vExplainations1.ColorFix = true;
            vExplainations1.ForeColor = System.Drawing.SystemColors.Highlight;
            vExplainations1.Image = null;
            vExplainations1.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            vExplainations1.Location = new System.Drawing.Point(12, 7);
            vExplainations1.Name = "vExplainations1";
            vExplainations1.Size = new System.Drawing.Size(375, 21);
            vExplainations1.TabIndex = 0;
            vExplainations1.Text = "Choisissez les options d'édition des résultats du plan d'intéressement :";
            vExplainations1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            vToolTip.SetToolTip(vExplainations1, "");
            // 
            // vButtonTemplateOK
            // 
            vButtonTemplateOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            vButtonTemplateOK.ButtonTemplate = MelnoBex.Templates.VButtonTemplateType.Niveau2;
            vButtonTemplateOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            vButtonTemplateOK.IconSize = 32;
            vButtonTemplateOK.Image = null;
            vButtonTemplateOK.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            vButtonTemplateOK.ImageFromIconPack = "Ok";
            vButtonTemplateOK.Location = new System.Drawing.Point(231, 110);
            vButtonTemplateOK.MultiLineLabel = true;
            vButtonTemplateOK.Name = "vButtonTemplateOK";
            vButtonTemplateOK.Size = new System.Drawing.Size(75, 23);
            vButtonTemplateOK.TabIndex = 1;
            vButtonTemplateOK.Text = "&Valider";
            vToolTip.SetToolTip(vButtonTemplateOK, "Valide les modifications et ferme la fenêtre");
            vButtonTemplateOK.UseVisualStyleBackColor = true;
            vButtonTemplateOK.Click += vButtonTemplateOK_Click;
            // 
            // vButtonTemplateCancel
            // 
            vButtonTemplateCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            vButtonTemplateCancel.ButtonTemplate = MelnoBex.Templates.VButtonTemplateType.Refuser;
            vButtonTemplateCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            vButtonTemplateCancel.IconSize = 32;
            vButtonTemplateCancel.Image = null;
            vButtonTemplateCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            vButtonTemplateCancel.ImageFromIconPack = "Annuler";
            vButtonTemplateCancel.Location = new System.Drawing.Point(312, 110);
            vButtonTemplateCancel.MultiLineLabel = true;
            vButtonTemplateCancel.Name = "vButtonTemplateCancel";
            vButtonTemplateCancel.Size = new System.Drawing.Size(75, 23);
            vButtonTemplateCancel.TabIndex = 2;
            vButtonTemplateCancel.Text = "&Annuler";
            vToolTip.SetToolTip(vButtonTemplateCancel, "Annule la modification des données et revient aux valeurs précédentes");
            vButtonTemplateCancel.UseVisualStyleBackColor = true;
            vButtonTemplateCancel.Click += vButtonTemplateCancel_Click;
            // 
            // vCheckBoxMag
            // 
            vCheckBoxMag.AutoSize = true;
            vCheckBoxMag.BackColor = System.Drawing.SystemColors.Control;
            vCheckBoxMag.ImageFromIconPack = null;
            vCheckBoxMag.Location = new System.Drawing.Point(36, 58);
            vCheckBoxMag.Name = "vCheckBoxMag";
            vCheckBoxMag.Size = new System.Drawing.Size(248, 17);
            vCheckBoxMag.TabIndex = 3;
            vCheckBoxMag.Text = "Résultats par magasin plutôt que par vendeurs.";
            vToolTip.SetToolTip(vCheckBoxMag, "Présente le rapport d'intéressement en mode collectif pour chaque magasin.");
            vCheckBoxMag.UseVisualStyleBackColor = true;
            // 
            // vCheckBoxDetail
            // 
            vCheckBoxDetail.AutoSize = true;
            vCheckBoxDetail.BackColor = System.Drawing.SystemColors.Control;
            vCheckBoxDetail.Checked = true;
            vCheckBoxDetail.CheckState = System.Windows.Forms.CheckState.Checked;
            vCheckBoxDetail.ImageFromIconPack = null;
            vCheckBoxDetail.Location = new System.Drawing.Point(36, 35);
            vCheckBoxDetail.Name = "vCheckBoxDetail";
            vCheckBoxDetail.Size = new System.Drawing.Size(111, 17);
            vCheckBoxDetail.TabIndex = 4;
            vCheckBoxDetail.Text = "Résultats détaillés";
            vToolTip.SetToolTip(vCheckBoxDetail, "Présente un rapport d'intéressement détaillé plutôt que sommaire.");
            vCheckBoxDetail.UseVisualStyleBackColor = true;
            // 
            // vCheckBoxSeparate
            // 
            vCheckBoxSeparate.AutoSize = true;
            vCheckBoxSeparate.BackColor = System.Drawing.SystemColors.Control;
            vCheckBoxSeparate.ImageFromIconPack = null;
            vCheckBoxSeparate.Location = new System.Drawing.Point(36, 81);
            vCheckBoxSeparate.Name = "vCheckBoxSeparate";
            vCheckBoxSeparate.Size = new System.Drawing.Size(253, 17);
            vCheckBoxSeparate.TabIndex = 5;
            vCheckBoxSeparate.Text = "Séparer les résultats pour distribution individuelle";
            vToolTip.SetToolTip(vCheckBoxSeparate, "Sépare les résultats pour qu'ils puissent être distribués aux concernés");
            vCheckBoxSeparate.UseVisualStyleBackColor = true;
            // 
            // ChoixResultat
            // 
            AcceptButton = vButtonTemplateOK;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = vButtonTemplateCancel;
            ClientSize = new System.Drawing.Size(399, 145);
            Controls.Add(vCheckBoxSeparate);
            Controls.Add(vCheckBoxDetail);
            Controls.Add(vCheckBoxMag);
            Controls.Add(vButtonTemplateCancel);
            Controls.Add(vButtonTemplateOK);
            Controls.Add(vExplainations1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ChoixResultat";
            Text = "Edition du résultat de plans d'intéressement";
            vToolTip.SetToolTip(this, "");
            ResumeLayout(false);
            PerformLayout();

        }

        #endregion

        private MelnoBex.Templates.VExplainations vExplainations1;
        private MelnoBex.Templates.VButtonTemplate vButtonTemplateOK;
        private MelnoBex.Templates.VButtonTemplate vButtonTemplateCancel;
        private MelnoBex.VCheckBox vCheckBoxMag;
        private MelnoBex.VCheckBox vCheckBoxDetail;
        private MelnoBex.VCheckBox vCheckBoxSeparate;
    }
}
