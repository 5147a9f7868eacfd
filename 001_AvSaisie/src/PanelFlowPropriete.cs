/*
 * Wraps a property editor (Proprieter) behind a checkbox so that a property takes part only when
 * the user ticks it. Ticking or unticking the box turns the editor on or off. Resizing stretches
 * the editor to the panel's width. Value, field name and mode pass straight through to the inner
 * editor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using MelnoBex;
using static TemplateObjet.ParamsControl.LocalComportement;

namespace AvSaisie
{
	public class PanelFlowPropriete : global::MelnoBex.VPanelFlow
	{
		private System.ComponentModel.IContainer components = null;
		private global::MelnoBex.VCheckBox vCheckProp;
		private global::AvSaisie.Proprieter proprieter1;
		public PanelFlowPropriete()
		{
			this.InitializeComponent();
			// The editor starts disabled to match the unticked checkbox, and only the
			// CheckedChanged handler turns it on.
			this.proprieter1.Enabled = false;
		}
		public PanelFlowPropriete(bool isMod, byte Niveau)
			: this()
		{
			// The default constructor runs first, so the editor exists before its mode and level
			// are set.
			this.proprieter1.SetNiveau(isMod, Niveau);
		}
		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint(pe);
		}
		private void PanelFlowPropriete_Resize(object sender, EventArgs e)
		{
			// The editor keeps its left offset and fills the width minus a 2-pixel margin, so a
			// 100-pixel panel with the editor at 25 gives a width of 73.
			this.proprieter1.SetBounds(this.proprieter1.Left, this.proprieter1.Top, this.Width - this.proprieter1.Left - 2, this.proprieter1.Height);
		}
		public string GetValue()
		{
			return this.proprieter1.GetValue();
		}
		public string GetChamp()
		{
			return this.proprieter1.GetChamp();
		}
		public bool isMod
		{
			get
			{
				return this.proprieter1.isMod;
			}
		}
		/// <summary>
		/// Tells callers whether the user ticked this property, separately from the value the
		/// editor holds.
		/// </summary>
		public bool actif
		{
			get
			{
				return this.vCheckProp.Checked;
			}
		}
		private void vCheckProp_CheckedChanged(object sender, EventArgs e)
		{
			this.proprieter1.Enabled = this.vCheckProp.Checked;
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			this.proprieter1 = new global::AvSaisie.Proprieter();
			this.vCheckProp = new global::MelnoBex.VCheckBox();
			this.SuspendLayout();
			// 
			// proprieter1
			// 
			this.proprieter1.Location = new System.Drawing.Point(25, 3);
			this.proprieter1.Margin = new System.Windows.Forms.Padding(4);
			this.proprieter1.MetierModele = null;
			this.proprieter1.Name = "proprieter1";
			this.proprieter1.Size = new System.Drawing.Size(70, 35);
			this.proprieter1.TabIndex = 2;
			// 
			// vCheckProp
			// 
			this.vCheckProp.AutoSize = true;
			this.vCheckProp.BackColor = global::System.Drawing.SystemColors.Control;
			this.vCheckProp.ImageFromIconPack = null;
			this.vCheckProp.Location = new System.Drawing.Point(3, 3);
			this.vCheckProp.Name = "vCheckProp";
			this.vCheckProp.Size = new System.Drawing.Size(15, 14);
			this.vCheckProp.TabIndex = 3;
			this.vCheckProp.UseVisualStyleBackColor = true;
			this.vCheckProp.CheckedChanged += new global::System.EventHandler(this.vCheckProp_CheckedChanged);
			// 
			// PanelFlowPropriete
			// 
			this.Controls.Add(this.vCheckProp);
			this.Controls.Add(this.proprieter1);
			this.Name = "vPanelFlow6";
			this.Size = new System.Drawing.Size(100, 33);
			this.TabIndex = 21;
			this.Resize += new global::System.EventHandler(this.PanelFlowPropriete_Resize);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
