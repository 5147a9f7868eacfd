namespace Referencier.Utilitaires
{
    partial class ArgsExportationEDI
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.vPanel1 = new MelnoBex.VPanel();
            this.vSansBuffer = new MelnoBex.VCheckBox();
            this.vOneInsert = new MelnoBex.VCheckBox();
            this.vCheckRetour = new MelnoBex.VCheckBox();
            this.vCheckMessageEdi = new MelnoBex.VCheckBox();
            this.bMagasin1 = new BMagasin();
            this.bMagasin = new Listes.BColumnHeader();
            this.bCodeMagasin = new Listes.BColumnHeader();
            this.bAPI = new Listes.BColumnHeader();
            this.bZZZ = new Listes.BColumnHeader();
            this.bPq = new Listes.BColumnHeader();
            this.bX47 = new Listes.BColumnHeader();
            this.bMarque1 = new BMarque();
            this.bMarque = new Listes.BColumnHeader();
            this.bCodeMarque = new Listes.BColumnHeader();
            this.vNumericUpDown1 = new MelnoBex.VNumericUpDown();
            this.vLabel10 = new MelnoBex.VLabel();
            this.vDate = new MelnoBex.VTextBox();
            this.vLabel9 = new MelnoBex.VLabel();
            this.avComboBoxEnum1 = new MelnoBex.AvComboBoxEnum();
            this.vLabel8 = new MelnoBex.VLabel();
            this.vLabel4 = new MelnoBex.VLabel();
            this.vLabel3 = new MelnoBex.VLabel();
            this.vRecepteur = new MelnoBex.VTextBox();
            this.vEmetteur = new MelnoBex.VTextBox();
            this.sendWorkControl1 = new CronDesigner.LocalControls.SendWorkControl();
            this.vLabel17 = new MelnoBex.VLabel();
            this.avFounisseur = new AvTextBox.AvRechFile();
            this.bType = new BrowseTImp();
            this.vTooltip1 = new MelnoBex.VTooltip();
            this.vPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // vPanel1
            // 
            this.vPanel1.BackColor = System.Drawing.SystemColors.Control;
            this.vPanel1.Controls.Add(this.vSansBuffer);
            this.vPanel1.Controls.Add(this.vOneInsert);
            this.vPanel1.Controls.Add(this.vCheckRetour);
            this.vPanel1.Controls.Add(this.vCheckMessageEdi);
            this.vPanel1.Controls.Add(this.bMagasin1);
            this.vPanel1.Controls.Add(this.bMarque1);
            this.vPanel1.Controls.Add(this.vNumericUpDown1);
            this.vPanel1.Controls.Add(this.vLabel10);
            this.vPanel1.Controls.Add(this.vDate);
            this.vPanel1.Controls.Add(this.vLabel9);
            this.vPanel1.Controls.Add(this.avComboBoxEnum1);
            this.vPanel1.Controls.Add(this.vLabel8);
            this.vPanel1.Controls.Add(this.vLabel4);
            this.vPanel1.Controls.Add(this.vLabel3);
            this.vPanel1.Controls.Add(this.vRecepteur);
            this.vPanel1.Controls.Add(this.vEmetteur);
            this.vPanel1.Controls.Add(this.sendWorkControl1);
            this.vPanel1.Controls.Add(this.vLabel17);
            this.vPanel1.Controls.Add(this.avFounisseur);
            this.vPanel1.Controls.Add(this.bType);
            this.vPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vPanel1.Location = new System.Drawing.Point(0, 0);
            this.vPanel1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vPanel1.Name = "vPanel1";
            this.vPanel1.Size = new System.Drawing.Size(1143, 578);
            this.vPanel1.TabIndex = 0;
            this.vTooltip1.SetToolTip(this.vPanel1, "");
            // 
            // vSansBuffer
            // 
            this.vSansBuffer.BackColor = System.Drawing.SystemColors.Control;
            this.vSansBuffer.ImageFromIconPack = null;
            this.vSansBuffer.Location = new System.Drawing.Point(423, 37);
            this.vSansBuffer.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vSansBuffer.Name = "vSansBuffer";
            this.vSansBuffer.Size = new System.Drawing.Size(328, 21);
            this.vSansBuffer.TabIndex = 17;
            this.vSansBuffer.Text = "Sans contrôle sur le téléversement";
            this.vTooltip1.SetToolTip(this.vSansBuffer, "");
            this.vSansBuffer.UseVisualStyleBackColor = true;
            // 
            // vOneInsert
            // 
            this.vOneInsert.BackColor = System.Drawing.SystemColors.Control;
            this.vOneInsert.ImageFromIconPack = null;
            this.vOneInsert.Location = new System.Drawing.Point(607, 4);
            this.vOneInsert.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vOneInsert.Name = "vOneInsert";
            this.vOneInsert.Size = new System.Drawing.Size(303, 26);
            this.vOneInsert.TabIndex = 15;
            this.vOneInsert.Text = "Utiliser la date de première insertion";
            this.vTooltip1.SetToolTip(this.vOneInsert, "Utiliser la date de première insertion dans la base locale comme référence");
            this.vOneInsert.UseVisualStyleBackColor = true;
            // 
            // vCheckRetour
            // 
            this.vCheckRetour.BackColor = System.Drawing.SystemColors.Control;
            this.vCheckRetour.ImageFromIconPack = null;
            this.vCheckRetour.Location = new System.Drawing.Point(917, 5);
            this.vCheckRetour.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vCheckRetour.Name = "vCheckRetour";
            this.vCheckRetour.Size = new System.Drawing.Size(161, 26);
            this.vCheckRetour.TabIndex = 16;
            this.vCheckRetour.Text = "Retour à la ligne";
            this.vTooltip1.SetToolTip(this.vCheckRetour, "");
            this.vCheckRetour.UseVisualStyleBackColor = true;
            // 
            // vCheckMessageEdi
            // 
            this.vCheckMessageEdi.BackColor = System.Drawing.SystemColors.Control;
            this.vCheckMessageEdi.ImageFromIconPack = null;
            this.vCheckMessageEdi.Location = new System.Drawing.Point(423, 4);
            this.vCheckMessageEdi.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vCheckMessageEdi.Name = "vCheckMessageEdi";
            this.vCheckMessageEdi.Size = new System.Drawing.Size(176, 26);
            this.vCheckMessageEdi.TabIndex = 14;
            this.vCheckMessageEdi.Text = "Message EDI";
            this.vTooltip1.SetToolTip(this.vCheckMessageEdi, "");
            this.vCheckMessageEdi.UseVisualStyleBackColor = true;
            // 
            // bMagasin1
            // 
            this.bMagasin1.BackColor_ligne1 = System.Drawing.Color.FromArgb(220, 232, 255);
            this.bMagasin1.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.bMagasin1.BClone = null;
            this.bMagasin1.BCreer = null;
            this.bMagasin1.BModifier = null;
            this.bMagasin1.BSelect = null;
            this.bMagasin1.BSupprimer = null;
            this.bMagasin1.ColorDisable = System.Drawing.SystemColors.GrayText;
            this.bMagasin1.ColorFondTotal = System.Drawing.SystemColors.Window;
            this.bMagasin1.ColorGrille = System.Drawing.Color.LightGray;
            this.bMagasin1.ColorPreSelectFond = System.Drawing.Color.FromArgb(224, 238, 249);
            this.bMagasin1.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            this.bMagasin1.ColorSelectFond = System.Drawing.Color.FromArgb(160, 208, 246);
            this.bMagasin1.ColorTotal = System.Drawing.SystemColors.WindowText;
            this.bMagasin1.Columns.AddRange(new Listes.BColumnHeader[] {
            this.bMagasin,
            this.bCodeMagasin,
            this.bAPI,
            this.bZZZ,
            this.bPq,
            this.bX47});
            this.bMagasin1.FenetrePop = false;
            this.bMagasin1.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.bMagasin1.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.bMagasin1.isRGPD = false;
            this.bMagasin1.Location = new System.Drawing.Point(7, 343);
            this.bMagasin1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.bMagasin1.Metro = false;
            this.bMagasin1.Name = "bMagasin1";
            this.bMagasin1.SaisieBox = true;
            this.bMagasin1.SelectNiveauTree = 0;
            this.bMagasin1.Size = new System.Drawing.Size(408, 196);
            this.bMagasin1.TabIndex = 13;
            this.bMagasin1.TailleHeader = 20;
            this.bMagasin1.Tailleligne = 18;
            this.bMagasin1.TailleSupHeader = 20;
            this.bMagasin1.Text = "bMagasin1";
            this.vTooltip1.SetToolTip(this.bMagasin1, "");
            this.bMagasin1.TreeColumn = null;
            this.bMagasin1.TypeFormSaisie = "";
            // 
            // bMagasin
            // 
            this.bMagasin.CheckBox = true;
            this.bMagasin.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bMagasin.ColForeColor = System.Drawing.Color.Black;
            this.bMagasin.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bMagasin.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bMagasin.FormatChamp = RepCommon.ColumnCasing.Recherche;
            this.bMagasin.IconPackImg = null;
            this.bMagasin.ImageIndex = 0;
            this.bMagasin.ListView = this.bMagasin1;
            this.bMagasin.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bMagasin.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bMagasin.Text = "Magasins";
            this.bMagasin.Width = 120;
            // 
            // bCodeMagasin
            // 
            this.bCodeMagasin.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCodeMagasin.ColForeColor = System.Drawing.Color.Black;
            this.bCodeMagasin.ColonneEdit = true;
            this.bCodeMagasin.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCodeMagasin.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bCodeMagasin.FormatChamp = RepCommon.ColumnCasing.Normal;
            this.bCodeMagasin.IconPackImg = null;
            this.bCodeMagasin.ListView = this.bMagasin1;
            this.bCodeMagasin.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bCodeMagasin.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCodeMagasin.Text = "Codes magasins";
            this.bCodeMagasin.Width = 160;
            // 
            // bAPI
            // 
            this.bAPI.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bAPI.ColForeColor = System.Drawing.Color.Black;
            this.bAPI.ColonneEdit = true;
            this.bAPI.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bAPI.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bAPI.FormatChamp = RepCommon.ColumnCasing.Normal;
            this.bAPI.IconPackImg = null;
            this.bAPI.ListView = this.bMagasin1;
            this.bAPI.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bAPI.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bAPI.Text = "API/ADJ";
            this.bAPI.Width = 80;
            // 
            // bZZZ
            // 
            this.bZZZ.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bZZZ.ColForeColor = System.Drawing.Color.Black;
            this.bZZZ.ColonneEdit = true;
            this.bZZZ.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bZZZ.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bZZZ.FormatChamp = RepCommon.ColumnCasing.Normal;
            this.bZZZ.IconPackImg = null;
            this.bZZZ.ListView = this.bMagasin1;
            this.bZZZ.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bZZZ.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bZZZ.Text = "ZZZ";
            this.bZZZ.Width = 80;
            // 
            // bPq
            // 
            this.bPq.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bPq.ColForeColor = System.Drawing.Color.Black;
            this.bPq.ColonneEdit = true;
            this.bPq.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bPq.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bPq.FormatChamp = RepCommon.ColumnCasing.Normal;
            this.bPq.IconPackImg = null;
            this.bPq.ListView = this.bMagasin1;
            this.bPq.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bPq.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bPq.Text = "PQ";
            this.bPq.Width = 80;
            // 
            // bX47
            // 
            this.bX47.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bX47.ColForeColor = System.Drawing.Color.Black;
            this.bX47.ColonneEdit = true;
            this.bX47.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bX47.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bX47.FormatChamp = RepCommon.ColumnCasing.Normal;
            this.bX47.IconPackImg = null;
            this.bX47.ListView = this.bMagasin1;
            this.bX47.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bX47.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bX47.Text = "X47";
            this.bX47.Width = 89;
            // 
            // bMarque1
            // 
            this.bMarque1.BackColor_ligne1 = System.Drawing.Color.FromArgb(220, 232, 255);
            this.bMarque1.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.bMarque1.BClone = null;
            this.bMarque1.BCreer = null;
            this.bMarque1.BModifier = null;
            this.bMarque1.BSelect = null;
            this.bMarque1.BSupprimer = null;
            this.bMarque1.ColorDisable = System.Drawing.SystemColors.GrayText;
            this.bMarque1.ColorFondTotal = System.Drawing.SystemColors.Window;
            this.bMarque1.ColorGrille = System.Drawing.Color.LightGray;
            this.bMarque1.ColorPreSelectFond = System.Drawing.Color.FromArgb(224, 238, 249);
            this.bMarque1.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            this.bMarque1.ColorSelectFond = System.Drawing.Color.FromArgb(160, 208, 246);
            this.bMarque1.ColorTotal = System.Drawing.SystemColors.WindowText;
            this.bMarque1.Columns.AddRange(new Listes.BColumnHeader[] {
            this.bMarque,
            this.bCodeMarque});
            this.bMarque1.FenetrePop = false;
            this.bMarque1.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.bMarque1.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.bMarque1.isRGPD = false;
            this.bMarque1.Location = new System.Drawing.Point(8, 201);
            this.bMarque1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.bMarque1.Metro = false;
            this.bMarque1.Name = "bMarque1";
            this.bMarque1.SaisieBox = true;
            this.bMarque1.SelectNiveauTree = 0;
            this.bMarque1.Size = new System.Drawing.Size(407, 135);
            this.bMarque1.TabIndex = 12;
            this.bMarque1.TailleHeader = 20;
            this.bMarque1.Tailleligne = 18;
            this.bMarque1.TailleSupHeader = 20;
            this.bMarque1.Text = "bMarque1";
            this.vTooltip1.SetToolTip(this.bMarque1, "");
            this.bMarque1.TreeColumn = null;
            this.bMarque1.TypeFormSaisie = "";
            // 
            // bMarque
            // 
            this.bMarque.CheckBox = true;
            this.bMarque.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bMarque.ColForeColor = System.Drawing.Color.Black;
            this.bMarque.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bMarque.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bMarque.IconPackImg = null;
            this.bMarque.ImageIndex = 0;
            this.bMarque.ListView = this.bMarque1;
            this.bMarque.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bMarque.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bMarque.Text = "Marques";
            this.bMarque.Width = 120;
            // 
            // bCodeMarque
            // 
            this.bCodeMarque.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCodeMarque.ColForeColor = System.Drawing.Color.Black;
            this.bCodeMarque.ColonneEdit = true;
            this.bCodeMarque.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCodeMarque.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bCodeMarque.FormatChamp = RepCommon.ColumnCasing.Normal;
            this.bCodeMarque.IconPackImg = null;
            this.bCodeMarque.ListView = this.bMarque1;
            this.bCodeMarque.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bCodeMarque.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bCodeMarque.Text = "Code des marques";
            this.bCodeMarque.Width = 160;
            // 
            // vNumericUpDown1
            // 
            this.vNumericUpDown1.BackColor = System.Drawing.SystemColors.Window;
            this.vNumericUpDown1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vNumericUpDown1.Location = new System.Drawing.Point(180, 70);
            this.vNumericUpDown1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vNumericUpDown1.Name = "vNumericUpDown1";
            this.vNumericUpDown1.Size = new System.Drawing.Size(233, 26);
            this.vNumericUpDown1.TabIndex = 5;
            this.vTooltip1.SetToolTip(this.vNumericUpDown1, "");
            // 
            // vLabel10
            // 
            this.vLabel10.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel10.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel10.Location = new System.Drawing.Point(4, 70);
            this.vLabel10.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.vLabel10.Name = "vLabel10";
            this.vLabel10.Size = new System.Drawing.Size(168, 26);
            this.vLabel10.TabIndex = 4;
            this.vLabel10.Text = "Nombre de jours précédent";
            this.vLabel10.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel10, "");
            // 
            // vDate
            // 
            this.vDate.ForceColor = false;
            this.vDate.Location = new System.Drawing.Point(179, 38);
            this.vDate.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vDate.Name = "vDate";
            this.vDate.Size = new System.Drawing.Size(233, 22);
            this.vDate.SupportTransparency = false;
            this.vDate.TabIndex = 3;
            this.vDate.TextInterieur = "";
            this.vTooltip1.SetToolTip(this.vDate, "");
            // 
            // vLabel9
            // 
            this.vLabel9.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel9.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel9.Location = new System.Drawing.Point(4, 37);
            this.vLabel9.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.vLabel9.Name = "vLabel9";
            this.vLabel9.Size = new System.Drawing.Size(168, 26);
            this.vLabel9.TabIndex = 2;
            this.vLabel9.Text = "Date d'exportation";
            this.vLabel9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel9, "");
            // 
            // avComboBoxEnum1
            // 
            this.avComboBoxEnum1.BackColor_ligne1 = System.Drawing.Color.FromArgb(220, 232, 255);
            this.avComboBoxEnum1.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.avComboBoxEnum1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.avComboBoxEnum1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.avComboBoxEnum1.DropDownWidth = 291;
            this.avComboBoxEnum1.Enumeration = "piu_Referencier.ExportationEDI.TypeExportEdit";
            this.avComboBoxEnum1.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.avComboBoxEnum1.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.avComboBoxEnum1.FormattingEnabled = true;
            this.avComboBoxEnum1.Location = new System.Drawing.Point(179, 5);
            this.avComboBoxEnum1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.avComboBoxEnum1.Name = "avComboBoxEnum1";
            this.avComboBoxEnum1.Size = new System.Drawing.Size(233, 23);
            this.avComboBoxEnum1.TabIndex = 1;
            this.vTooltip1.SetToolTip(this.avComboBoxEnum1, "");
            this.avComboBoxEnum1.SelectedIndexChanged += new System.EventHandler(this.avComboBoxEnum1_SelectedIndexChanged);
            // 
            // vLabel8
            // 
            this.vLabel8.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel8.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel8.Location = new System.Drawing.Point(4, 4);
            this.vLabel8.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.vLabel8.Name = "vLabel8";
            this.vLabel8.Size = new System.Drawing.Size(168, 26);
            this.vLabel8.TabIndex = 0;
            this.vLabel8.Text = "Type d'exportation";
            this.vLabel8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel8, "");
            // 
            // vLabel4
            // 
            this.vLabel4.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel4.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel4.Location = new System.Drawing.Point(4, 134);
            this.vLabel4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.vLabel4.Name = "vLabel4";
            this.vLabel4.Size = new System.Drawing.Size(168, 26);
            this.vLabel4.TabIndex = 8;
            this.vLabel4.Text = "Code récepteur";
            this.vLabel4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel4, "");
            // 
            // vLabel3
            // 
            this.vLabel3.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel3.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel3.Location = new System.Drawing.Point(4, 102);
            this.vLabel3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.vLabel3.Name = "vLabel3";
            this.vLabel3.Size = new System.Drawing.Size(168, 26);
            this.vLabel3.TabIndex = 6;
            this.vLabel3.Text = "Code émetteur ";
            this.vLabel3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel3, "");
            // 
            // vRecepteur
            // 
            this.vRecepteur.ForceColor = false;
            this.vRecepteur.Location = new System.Drawing.Point(179, 135);
            this.vRecepteur.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vRecepteur.Name = "vRecepteur";
            this.vRecepteur.Size = new System.Drawing.Size(233, 22);
            this.vRecepteur.SupportTransparency = false;
            this.vRecepteur.TabIndex = 9;
            this.vRecepteur.TextInterieur = "";
            this.vTooltip1.SetToolTip(this.vRecepteur, "");
            // 
            // vEmetteur
            // 
            this.vEmetteur.ForceColor = false;
            this.vEmetteur.Location = new System.Drawing.Point(179, 103);
            this.vEmetteur.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vEmetteur.Name = "vEmetteur";
            this.vEmetteur.Size = new System.Drawing.Size(233, 22);
            this.vEmetteur.SupportTransparency = false;
            this.vEmetteur.TabIndex = 7;
            this.vEmetteur.TextInterieur = "";
            this.vTooltip1.SetToolTip(this.vEmetteur, "");
            // 
            // sendWorkControl1
            // 
            this.sendWorkControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sendWorkControl1.AutoName = true;
            this.sendWorkControl1.BackColor = System.Drawing.SystemColors.Control;
            this.sendWorkControl1.Compression = true;
            this.sendWorkControl1.Destinataires = "";
            this.sendWorkControl1.EMail = "";
            this.sendWorkControl1.Filename = "Automatique";
            this.sendWorkControl1.FilePath = "";
            this.sendWorkControl1.Location = new System.Drawing.Point(421, 70);
            this.sendWorkControl1.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.sendWorkControl1.MinimumSize = new System.Drawing.Size(531, 799);
            this.sendWorkControl1.Name = "sendWorkControl1";
            this.sendWorkControl1.SaisieFilename = false;
            this.sendWorkControl1.SelectedMethod = RepGestionBase.Utilitaire.TacheCron.SendWorkMethods.SendURL;
            this.sendWorkControl1.Size = new System.Drawing.Size(704, 799);
            this.sendWorkControl1.Subject = "";
            this.sendWorkControl1.TabIndex = 18;
            this.vTooltip1.SetToolTip(this.sendWorkControl1, "");
            // 
            // vLabel17
            // 
            this.vLabel17.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel17.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel17.Location = new System.Drawing.Point(3, 167);
            this.vLabel17.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.vLabel17.Name = "vLabel17";
            this.vLabel17.Size = new System.Drawing.Size(168, 26);
            this.vLabel17.TabIndex = 10;
            this.vLabel17.Text = "Fournisseur";
            this.vLabel17.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vLabel17, "");
            // 
            // avFounisseur
            // 
            this.avFounisseur.BackColor = System.Drawing.SystemColors.Control;
            this.avFounisseur.FormSize = new System.Drawing.Size(0, 0);
            this.avFounisseur.IgnoreRef = "";
            this.avFounisseur.Location = new System.Drawing.Point(179, 167);
            this.avFounisseur.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.avFounisseur.MaxLength = 0;
            this.avFounisseur.Name = "avFounisseur";
            this.avFounisseur.Size = new System.Drawing.Size(235, 23);
            this.avFounisseur.TabIndex = 11;
            this.avFounisseur.TableToUse = AvTextBox.AvRechFile.table.Fournisseur;
            this.vTooltip1.SetToolTip(this.avFounisseur, "");
            this.avFounisseur.DataValidated += new System.EventHandler(this.avFounisseur_DataValidated);
            // 
            // bType
            // 
            this.bType.BackColor_ligne1 = System.Drawing.Color.FromArgb(220, 232, 255);
            this.bType.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.bType.BClone = null;
            this.bType.BCreer = null;
            this.bType.BModifier = null;
            this.bType.BSelect = null;
            this.bType.BSupprimer = null;
            this.bType.ColorDisable = System.Drawing.SystemColors.GrayText;
            this.bType.ColorFondTotal = System.Drawing.SystemColors.Window;
            this.bType.ColorGrille = System.Drawing.Color.LightGray;
            this.bType.ColorPreSelectFond = System.Drawing.Color.FromArgb(224, 238, 249);
            this.bType.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            this.bType.ColorSelectFond = System.Drawing.Color.FromArgb(160, 208, 246);
            this.bType.ColorTotal = System.Drawing.SystemColors.WindowText;
            this.bType.FenetrePop = false;
            this.bType.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.bType.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.bType.isRGPD = false;
            this.bType.Location = new System.Drawing.Point(0, 0);
            this.bType.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.bType.Metro = false;
            this.bType.Name = "bType";
            this.bType.SelectNiveauTree = 0;
            this.bType.Size = new System.Drawing.Size(0, 0);
            this.bType.TabIndex = 14;
            this.bType.TailleHeader = 20;
            this.bType.Tailleligne = 18;
            this.bType.TailleSupHeader = 20;
            this.vTooltip1.SetToolTip(this.bType, "");
            this.bType.TreeColumn = null;
            this.bType.TypeFormSaisie = "";
            // 
            // vTooltip1
            // 
            this.vTooltip1.AutoPopDelay = 5000;
            this.vTooltip1.ToolTipTitle = "";
            this.vTooltip1.UseAnimation = true;
            // 
            // ArgsExportationEDI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.vPanel1);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "ArgsExportationEDI";
            this.Size = new System.Drawing.Size(1143, 578);
            this.vTooltip1.SetToolTip(this, "");
            this.vPanel1.ResumeLayout(false);
            this.vPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        private BrowseTImp bType;
        private MelnoBex.VPanel vPanel1;
        private MelnoBex.VTooltip vTooltip1;
        private MelnoBex.VLabel vLabel17;
        private AvTextBox.AvRechFile avFounisseur;
        private CronDesigner.LocalControls.SendWorkControl sendWorkControl1;
        private MelnoBex.VLabel vLabel4;
        private MelnoBex.VLabel vLabel3;
        private MelnoBex.VTextBox vRecepteur;
        private MelnoBex.VTextBox vEmetteur;
        private MelnoBex.AvComboBoxEnum avComboBoxEnum1;
        private MelnoBex.VLabel vLabel8;
        private MelnoBex.VTextBox vDate;
        private MelnoBex.VLabel vLabel9;
        private MelnoBex.VNumericUpDown vNumericUpDown1;
        private MelnoBex.VLabel vLabel10;
        private BMagasin bMagasin1;
        private Listes.BColumnHeader bMagasin;
        private BMarque bMarque1;
        private Listes.BColumnHeader bMarque;
        private Listes.BColumnHeader bCodeMarque;
        private Listes.BColumnHeader bCodeMagasin;
        private Listes.BColumnHeader bAPI;
        private Listes.BColumnHeader bZZZ;
        private Listes.BColumnHeader bPq;
        private Listes.BColumnHeader bX47;
        private MelnoBex.VCheckBox vCheckMessageEdi;
        private MelnoBex.VCheckBox vCheckRetour;
        private MelnoBex.VCheckBox vOneInsert;
        private MelnoBex.VCheckBox vSansBuffer;
    }
}
