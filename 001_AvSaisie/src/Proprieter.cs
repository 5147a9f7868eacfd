/*
 * Edits one configurable property, chosen by a level number and by whether it is in model mode or
 * criteria mode. SetNiveau reads the property's type and caption from the current user's
 * parameters and shows only the input control for that type. When in model mode with a model
 * attached, Set loads the stored value into that control, and each change handler writes GetValue
 * back to the model. GetValue turns whatever control is active into a string, and Set reads that
 * same string form back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using MelnoBex;
using norteRo.Metier.Mouvement;
using static TemplateObjet.ParamsControl.LocalComportement;

namespace AvSaisie
{
	public class Proprieter : global::MelnoBex.VUserControl
	{
		/// <summary>
		/// Chosen in SetNiveau; Set, GetValue and the handlers all switch on it to pick the active
		/// control.
		/// </summary>
		private global::TemplateObjet.ParamsControl.LocalComportement.TypePropriete typePropriete;
		/// <summary>
		/// The level is appended to every parameter key and to the field name, and it selects the
		/// property in the model.
		/// </summary>
		byte Niveau;
		MetierModele _MetierModele = null;
		public MetierModele MetierModele
		{
			get { return _MetierModele; }
			set
			{ 
				this._MetierModele = value;
				// Loading waits for the window handle, so a model assigned before the control is
				// shown is not pushed into the inputs at that point.
				if (value != null && IsHandleCreated) Set();
			}
		}
		public byte GetNiveau()
		{
			return Niveau;
		}
		private System.ComponentModel.IContainer components = null;

		public Proprieter()
		{
			InitializeComponent();
		}
		public Proprieter(bool isMod, byte Niveau)
			: this()
		{
			SetNiveau(isMod, Niveau);
			
		}
		public TypePropriete GetTypePropriete()
		{
			return this.typePropriete;
		}
		public void SetNiveau(bool isMod, byte Niveau)
		{
			this.isMod=isMod;
			this.Niveau=Niveau;
			this.MetierModele = this.MetierModele;
			// Keys follow the form "Params" + mode + name + level, so model mode at level 3 reads
			// "ParamsModTypePropriete3".
			this.typePropriete = (global::TemplateObjet.ParamsControl.LocalComportement.TypePropriete)Parametre.CurrentUser.Params.GetInt32("Params" + (isMod ? "Mod" : "Crit") + "TypePropriete" + Niveau.ToString());
			this.vLabelPropriete.Text = Parametre.CurrentUser.Params.GetString("Params" + (isMod ? "Mod" : "Crit") + "NamePropriete" + Niveau.ToString());
			// Every input is hidden first so that only the control picked by the switch below is
			// shown.
			this.vCheckPropriete.Visible=false;
			this.vLabelPropriete.Visible=true;
			this.vTextpropriete.Visible=false;
			this.vNPropriete.Visible=false;
			this.avRechPropriete.Visible=false;
			// Numeric entry is bounded to plus or minus one million for both whole and decimal
			// types.
			this.vNPropriete.Minimum = -1000000;
			this.vNPropriete.Maximum = 1000000;
			this.vComboBox1.Visible = false;
			this.avDate1.Visible = false;
			switch (typePropriete)
			{
				// Unknown types fall through to Aucun and show only the caption label.
				default:
				case TypePropriete.Aucun:
					break;
				case TypePropriete.Text:
					this.vTextpropriete.Visible = true;
					this.vTextpropriete.Multiline = false;
					break;
				case TypePropriete.Booleen:
					// A boolean shows its caption on the checkbox itself, so the separate label is
					// hidden.
					this.vCheckPropriete.Text = Parametre.CurrentUser.Params.GetString("Params" + (isMod ? "Mod" : "Crit") + "NamePropriete" + Niveau.ToString());
					this.vCheckPropriete.Visible = true;
					this.vLabelPropriete.Visible = false;
					break;
				case TypePropriete.Int:
					this.vNPropriete.Visible = true;
					this.vNPropriete.DecimalPlaces = 0;
					break;
				case TypePropriete.Decimal:
					this.vNPropriete.Visible = true;
					this.vNPropriete.DecimalPlaces = 2;
					break;
				case TypePropriete.Table:
					// The lookup table is found by enum name, for example "CritPropriete2";
					// Enum.Parse throws if no such member exists.
					this.avRechPropriete.TableToUse=(AvTextBox.AvRechFile.table)(Enum.Parse(typeof(AvTextBox.AvRechFile.table),(isMod ? "Mod" : "Crit") + "Propriete" + Niveau.ToString())); 
					this.avRechPropriete.Visible = true;
					break;
				case TypePropriete.Formule:
					this.vComboBox1.Items.Clear();
					// The formula choices are stored as one '|'-separated string, so "A|B|C" gives
					// three items.
					this.vComboBox1.Items.AddRange(Parametre.CurrentUser.Params.GetString("Params" + (isMod ? "Mod" : "Crit") + "FormulePropriete" + Niveau.ToString()).Split(new char[] { '|' }));
					this.vComboBox1.Visible = true;
					break;
				case TypePropriete.Memo:
					this.vTextpropriete.Visible = true;
					this.vTextpropriete.Multiline = true;
					break;
				case TypePropriete.Date:
					this.avDate1.Visible = true;
					break;
			}
		}
		public bool isMod { get; internal set; }
		/// <summary>
		/// The field name is "propriete" plus the level, so level 3 gives "propriete3".
		/// </summary>
		public string GetChamp()
		{
			return "propriete" + Niveau.ToString();
		}

		public void Set()
		{
			// Values are loaded only in model mode; criteria mode leaves the controls as they are.
			if (isMod && MetierModele!=null)
			{
				string val = MetierModele.GetModelePropriete(this.Niveau);
				switch (typePropriete)
				{
					default:
					case TypePropriete.Aucun:
						break;
					case TypePropriete.Text:
						this.vTextpropriete.Text = val;
						break;
					case TypePropriete.Booleen:
						// Only the exact string "1" ticks the box, which matches what GetValue
						// writes.
						if (val == "1")
							this.vCheckPropriete.Checked = true;
						else
							this.vCheckPropriete.Checked = false;
						break;
					case TypePropriete.Int:
						// If the conversion fails, the exception is swallowed and the previous
						// value stays.
						try { this.vNPropriete.Value = Convert.ToInt32(val); }
						catch { }
						break;
					case TypePropriete.Decimal:
						// Invariant culture means "12.50" is read with a dot whatever the user's
						// locale, matching the format GetValue writes.
						try { this.vNPropriete.Value = Convert.ToDecimal(val, System.Globalization.NumberFormatInfo.InvariantInfo); }
						catch { }
						break;
					case TypePropriete.Table:
						this.avRechPropriete.Text = val; 
						break;
					case TypePropriete.Formule:
						this.vComboBox1.Text = val;
						break;
					case TypePropriete.Memo:
						this.vTextpropriete.Text = val; 
						break;
					case TypePropriete.Date:
						// A null or empty stored date leaves the date control unchanged.
						if (val != null && val!="")
                            this.avDate1.Date = Convert.ToDateTime(val);
						break;
				}
			}
		}
		public string GetValue()
		{
			// Aucun and unknown types give an empty string.
			switch (typePropriete)
			{
				default:
				case TypePropriete.Aucun:
					return "";
				case TypePropriete.Text:
					return this.vTextpropriete.Text;
				case TypePropriete.Booleen:
					if (vCheckPropriete.Checked)
						return "1";
					else
						return "0";
				case TypePropriete.Int:
					return this.vNPropriete.ValueInt.ToString();
				case TypePropriete.Decimal:
					// Written with invariant culture so that Set can read it back whatever the
					// user's locale.
					return this.vNPropriete.Value.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
				case TypePropriete.Table:
					return this.avRechPropriete.Text;
				case TypePropriete.Formule:
                    return this.vComboBox1.Text;
				case TypePropriete.Memo:
					return this.vTextpropriete.Text;
				case TypePropriete.Date:
					// The date is stored as year-month-day with no time part.
					return this.avDate1.Date.ToString("yyyy-MM-dd");
			}
		}

		private void vCheckPropriete_Click(object sender, EventArgs e)
		{
			// Edits reach the model only in model mode with a model attached; in criteria mode the
			// value is read later through GetValue.
			if (this.MetierModele != null && this.isMod)
				this.MetierModele.SetModelePropriete(this.Niveau, this.GetValue(), false);
		}

		private void avRechPropriete_DataValidated(object sender, EventArgs e)
		{
			if (this.MetierModele != null && this.isMod)
				this.MetierModele.SetModelePropriete(this.Niveau, this.GetValue(), false);
		}

		private void vNPropriete_DataChanged(object sender, EventArgs e)
		{
			if (this.MetierModele != null && this.isMod)
				this.MetierModele.SetModelePropriete(this.Niveau, this.GetValue(), false);
		}

		private void vTextpropriete_DataChanged(object sender, EventArgs e)
		{
			if (this.MetierModele != null && this.isMod)
				this.MetierModele.SetModelePropriete(this.Niveau, this.GetValue(), false);
		}

		private void Proprieter_Resize(object sender, EventArgs e)
		{
			// Each input is pinned at x = 197 and stretched to the control's width minus its left
			// offset and 2 pixels; at the default width of 642 that gives 443.
			this.vTextpropriete.SetBounds(197, this.vTextpropriete.Top, this.Width - this.vTextpropriete.Left - 2, this.vTextpropriete.Height);
			this.avRechPropriete.SetBounds(197, this.avRechPropriete.Top, this.Width - this.avRechPropriete.Left - 2, this.avRechPropriete.Height);
			this.vNPropriete.SetBounds(197, this.vNPropriete.Top, this.Width - this.vNPropriete.Left - 2, this.vNPropriete.Height);
			this.vCheckPropriete.SetBounds(197, this.vCheckPropriete.Top, this.Width - this.vCheckPropriete.Left - 2, this.vCheckPropriete.Height);
			this.vComboBox1.SetBounds(197, this.vComboBox1.Top, this.Width - this.vComboBox1.Left - 2,this.vComboBox1.Height);
			this.avDate1.SetBounds(197, this.avDate1.Top, this.Width - this.avDate1.Left - 2, this.avDate1.Height);
		}

		/// <summary>
		/// The combo box's TextChanged and the date's DataChanged are also wired to this handler,
		/// so formula and date edits are saved the same way.
		/// </summary>
		private void avRechPropriete_DataChanged(object sender, EventArgs e)
		{
			if (this.MetierModele != null && this.isMod)
				this.MetierModele.SetModelePropriete(this.Niveau, this.GetValue(), false);
		}


		#region Code généré par le Concepteur de composants 

        private MelnoBex.VLabel vLabelPropriete;
        private MelnoBex.VCheckBox vCheckPropriete;
        private MelnoBex.VTextBox vTextpropriete;
        private MelnoBex.VNumericUpDown vNPropriete;
        private AvTextBox.AvRechFile avRechPropriete;
        private MelnoBex.VComboBox vComboBox1;
        private AvForm.AvDate avDate1;
        // REMARQUE : la procédure suivante est requise par le Concepteur de composants
        // Elle peut être modifiée en utilisant le Concepteur de composants. 
        // Ne la modifiez pas en utilisant l'éditeur de code.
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
			this.vNPropriete = new MelnoBex.VNumericUpDown();
			this.vTextpropriete = new MelnoBex.VTextBox();
			this.vLabelPropriete = new MelnoBex.VLabel();
			this.vCheckPropriete = new MelnoBex.VCheckBox();
			this.avRechPropriete = new AvTextBox.AvRechFile();
			this.vComboBox1 = new MelnoBex.VComboBox();
			this.avDate1 = new AvForm.AvDate();
			this.SuspendLayout();
			// 
			// vNPropriete
			// 
            this.vNPropriete.BackColor = System.Drawing.SystemColors.Window;
			this.vNPropriete.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vNPropriete.Location = new System.Drawing.Point(197, 5);
			this.vNPropriete.Name = "vNPropriete";
			this.vNPropriete.Size = new System.Drawing.Size(385, 21);
			this.vNPropriete.TabIndex = 3;
			this.vNPropriete.DataChanged += new System.EventHandler(this.vNPropriete_DataChanged);
			// 
			// vTextpropriete
			// 
			this.vTextpropriete.ForceColor = false;
			this.vTextpropriete.Location = new System.Drawing.Point(197, 5);
			this.vTextpropriete.Name = "vTextpropriete";
			this.vTextpropriete.Size = new System.Drawing.Size(386, 20);
			this.vTextpropriete.SupportTransparency = false;
			this.vTextpropriete.TabIndex = 2;
			this.vTextpropriete.TextInterieur = "";
			this.vTextpropriete.DataChanged += new System.EventHandler(this.vTextpropriete_DataChanged);
			// 
			// vLabelPropriete
			// 
			this.vLabelPropriete.Location = new System.Drawing.Point(0, 5);
			this.vLabelPropriete.Name = "vLabelPropriete";
			this.vLabelPropriete.Size = new System.Drawing.Size(191, 19);
			this.vLabelPropriete.TabIndex = 0;
			this.vLabelPropriete.Text = "...";
			// 
			// vCheckPropriete
			// 
			this.vCheckPropriete.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.vCheckPropriete.BackColor = System.Drawing.Color.Transparent;
			this.vCheckPropriete.ImageFromIconPack = null;
			this.vCheckPropriete.Location = new System.Drawing.Point(3, 3);
			this.vCheckPropriete.Name = "vCheckPropriete";
			this.vCheckPropriete.Size = new System.Drawing.Size(636, 21);
			this.vCheckPropriete.TabIndex = 1;
			this.vCheckPropriete.Text = "...";
			this.vCheckPropriete.UseVisualStyleBackColor = false;
			this.vCheckPropriete.Click += new System.EventHandler(this.vCheckPropriete_Click);
			// 
			// avRechPropriete
			// 
			this.avRechPropriete.BackColor = System.Drawing.SystemColors.Control;
			this.avRechPropriete.FormSize = new System.Drawing.Size(0, 0);
			this.avRechPropriete.IgnoreRef = "";
			this.avRechPropriete.Location = new System.Drawing.Point(192, 5);
			this.avRechPropriete.MaxLength = 32767;
			this.avRechPropriete.Name = "avRechPropriete";
			this.avRechPropriete.Size = new System.Drawing.Size(371, 23);
			this.avRechPropriete.TabIndex = 4;
			this.avRechPropriete.DataChanged += new System.EventHandler(this.avRechPropriete_DataChanged);
			this.avRechPropriete.DataValidated += new System.EventHandler(this.avRechPropriete_DataValidated);
			// 
			// vComboBox1
			// 
			this.vComboBox1.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
			this.vComboBox1.BackColor_ligne2 = System.Drawing.SystemColors.Window;
			this.vComboBox1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.vComboBox1.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
			this.vComboBox1.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
			this.vComboBox1.FormattingEnabled = true;
			this.vComboBox1.Location = new System.Drawing.Point(197, 6);
			this.vComboBox1.Name = "vComboBox1";
			this.vComboBox1.Size = new System.Drawing.Size(363, 21);
			this.vComboBox1.TabIndex = 5;
			this.vComboBox1.TextChanged += new System.EventHandler(this.avRechPropriete_DataChanged);
			// 
			// avDate1
			// 
			this.avDate1.BackColor = System.Drawing.SystemColors.Control;
			this.avDate1.DateMin = null;
			this.avDate1.Location = new System.Drawing.Point(197, 6);
			this.avDate1.Margin = new System.Windows.Forms.Padding(2);
			this.avDate1.MinimumSize = new System.Drawing.Size(0, 18);
			this.avDate1.Name = "avDate1";
			this.avDate1.Size = new System.Drawing.Size(76, 21);
			this.avDate1.TabIndex = 6;
			this.avDate1.DataChanged += new System.EventHandler(this.avRechPropriete_DataChanged);
			// 
			// Proprieter
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.avDate1);
			this.Controls.Add(this.vComboBox1);
			this.Controls.Add(this.avRechPropriete);
			this.Controls.Add(this.vNPropriete);
			this.Controls.Add(this.vTextpropriete);
			this.Controls.Add(this.vLabelPropriete);
			this.Controls.Add(this.vCheckPropriete);
			this.Name = "Proprieter";
			this.Size = new System.Drawing.Size(642, 27);
			this.Resize += new System.EventHandler(this.Proprieter_Resize);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
