namespace Splio
{
    partial class ArgsControle
    {
        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;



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

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.browseColumnHeader2 = new Browse.BrowseColumnHeader();
            this.browseColumnHeader1 = new Browse.BrowseColumnHeader();
            this.vPanel1 = new MelnoBex.VPanel();
            this.vinvalideTel = new MelnoBex.VCheckBox();
            this.vTelNom = new MelnoBex.VCheckBox();
            this.vemail = new MelnoBex.VCheckBox();
            this.avMultiMag1 = new AvControl.AvMultiMag();
            this.vLabel2 = new MelnoBex.VLabel();
            this.vSynchronisationstock = new MelnoBex.VCheckBox();
            this.browseColumnHeader3 = new Browse.BrowseColumnHeader();
            this.browseColumnHeader4 = new Browse.BrowseColumnHeader();
            this.vTooltip1 = new MelnoBex.VTooltip();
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
            this.browseColumnHeader1.FormatChamp = RepCommon.ColumnCasing.MIN;
            this.browseColumnHeader1.IconPackImg = null;
            this.browseColumnHeader1.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeader1.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeader1.Width = 120;
            // 
            // vPanel1
            // 
            this.vPanel1.BackColor = System.Drawing.SystemColors.Control;
            this.vPanel1.Controls.Add(this.vinvalideTel);
            this.vPanel1.Controls.Add(this.vTelNom);
            this.vPanel1.Controls.Add(this.vemail);
            this.vPanel1.Controls.Add(this.avMultiMag1);
            this.vPanel1.Controls.Add(this.vLabel2);
            this.vPanel1.Controls.Add(this.vSynchronisationstock);
            this.vPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vPanel1.Location = new System.Drawing.Point(0, 0);
            this.vPanel1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vPanel1.Name = "vPanel1";
            this.vPanel1.Padding = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.vPanel1.Size = new System.Drawing.Size(964, 415);
            this.vPanel1.TabIndex = 2;
            this.vTooltip1.SetToolTip(this.vPanel1, "");
            // 
            // vinvalideTel
            // 
            this.vinvalideTel.AutoSize = true;
            this.vinvalideTel.BackColor = System.Drawing.SystemColors.Control;
            this.vinvalideTel.ImageFromIconPack = null;
            this.vinvalideTel.Location = new System.Drawing.Point(369, 34);
            this.vinvalideTel.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vinvalideTel.Name = "vinvalideTel";
            this.vinvalideTel.Size = new System.Drawing.Size(190, 20);
            this.vinvalideTel.TabIndex = 32;
            this.vinvalideTel.Text = "Invalidation des téléphones";
            this.vTooltip1.SetToolTip(this.vinvalideTel, "");
            this.vinvalideTel.UseVisualStyleBackColor = true;
            // 
            // vTelNom
            // 
            this.vTelNom.AutoSize = true;
            this.vTelNom.BackColor = System.Drawing.SystemColors.Control;
            this.vTelNom.ImageFromIconPack = null;
            this.vTelNom.Location = new System.Drawing.Point(369, 6);
            this.vTelNom.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vTelNom.Name = "vTelNom";
            this.vTelNom.Size = new System.Drawing.Size(405, 20);
            this.vTelNom.TabIndex = 31;
            this.vTelNom.Text = "Fusion des téléphones portables avec nom et prénom identique";
            this.vTooltip1.SetToolTip(this.vTelNom, "");
            this.vTelNom.UseVisualStyleBackColor = true;
            // 
            // vemail
            // 
            this.vemail.AutoSize = true;
            this.vemail.BackColor = System.Drawing.SystemColors.Control;
            this.vemail.ImageFromIconPack = null;
            this.vemail.Location = new System.Drawing.Point(222, 6);
            this.vemail.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vemail.Name = "vemail";
            this.vemail.Size = new System.Drawing.Size(139, 20);
            this.vemail.TabIndex = 30;
            this.vemail.Text = "Fusion des e-mails";
            this.vTooltip1.SetToolTip(this.vemail, "");
            this.vemail.UseVisualStyleBackColor = true;
            // 
            // avMultiMag1
            // 
            this.avMultiMag1.BackColor = System.Drawing.SystemColors.Control;
            this.avMultiMag1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.avMultiMag1.LiaisonFiltre = null;
            this.avMultiMag1.Location = new System.Drawing.Point(7, 63);
            this.avMultiMag1.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.avMultiMag1.Name = "avMultiMag1";
            this.avMultiMag1.Size = new System.Drawing.Size(950, 346);
            this.avMultiMag1.TabIndex = 29;
            this.vTooltip1.SetToolTip(this.avMultiMag1, "");
            // 
            // vLabel2
            // 
            this.vLabel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.vLabel2.Location = new System.Drawing.Point(7, 26);
            this.vLabel2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.vLabel2.Name = "vLabel2";
            this.vLabel2.Size = new System.Drawing.Size(950, 37);
            this.vLabel2.TabIndex = 28;
            this.vLabel2.Text = "Magasins à traiter";
            this.vLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel2, "");
            // 
            // vSynchronisationstock
            // 
            this.vSynchronisationstock.AutoSize = true;
            this.vSynchronisationstock.BackColor = System.Drawing.SystemColors.Control;
            this.vSynchronisationstock.Dock = System.Windows.Forms.DockStyle.Top;
            this.vSynchronisationstock.ImageFromIconPack = null;
            this.vSynchronisationstock.Location = new System.Drawing.Point(7, 6);
            this.vSynchronisationstock.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vSynchronisationstock.Name = "vSynchronisationstock";
            this.vSynchronisationstock.Size = new System.Drawing.Size(950, 20);
            this.vSynchronisationstock.TabIndex = 15;
            this.vSynchronisationstock.Text = "Synchronisation totale ";
            this.vTooltip1.SetToolTip(this.vSynchronisationstock, "");
            this.vSynchronisationstock.UseVisualStyleBackColor = true;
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
            this.browseColumnHeader4.FormatChamp = RepCommon.ColumnCasing.MIN;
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
            // ArgsControle
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.vPanel1);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "ArgsControle";
            this.Size = new System.Drawing.Size(964, 415);
            this.vTooltip1.SetToolTip(this, "");
            this.vPanel1.ResumeLayout(false);
            this.vPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private MelnoBex.VPanel vPanel1;
        private MelnoBex.VTooltip vTooltip1;
        private MelnoBex.VCheckBox vSynchronisationstock;
        private Browse.BrowseColumnHeader browseColumnHeader1;
        private Browse.BrowseColumnHeader browseColumnHeader2;
        private Browse.BrowseColumnHeader browseColumnHeader3;
        private Browse.BrowseColumnHeader browseColumnHeader4;
        private MelnoBex.VLabel vLabel2;
        private AvControl.AvMultiMag avMultiMag1;
        private MelnoBex.VCheckBox vinvalideTel;
        private MelnoBex.VCheckBox vTelNom;
        private MelnoBex.VCheckBox vemail;
    }
}
