/*
 * A fixed tool window with no control box, holding one VProgressControl docked to fill it. On load
 * its height becomes 150 plus 30 per step, e.g. 240 for 3 steps. Closing asks the control to
 * cancel, and once closed the control's render timer is stopped. The Return key is swallowed.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using AvForm;
using TemplateObjet;

namespace DesignProgress
{
	/// <summary>
	/// Description résumée de VTraitmentProgressWin.
	/// </summary>
	internal sealed class VTraitmentProgressWin : AvForm.VForm
	{
		/// <summary> 
        /// Variable nécessaire au concepteur.
		/// </summary>
		private System.ComponentModel.IContainer components;
		internal VProgressControl vProgressBox;
		public VTraitmentProgressWin()
		{
			//
			// Requis pour la prise en charge du Concepteur Win Forms
			//
			InitializeComponent();
            this.Load += new EventHandler(VTraitmentProgressWin_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(VTraitmentProgressWin_Closing);

		}

        

        #region Construction / Destruction



		void VTraitmentProgressWin_Load(object sender, System.EventArgs e)
		{
			Height=150+this.vProgressBox.ProgressStats.NbSteps*30;
		}
		void VTraitmentProgressWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
            // e.Cancel is not set, so the window still closes; CancelAsked fires only if no cancel
            // was already asked.
            vProgressBox.Cancel();
		}

 

		/// <summary>
		/// Empêche l'appui sur ENTREE
		/// </summary>
		protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData)
		{
			// Returning true marks Return as handled, so it never reaches base processing.
			if(keyData==Keys.Return)
			{
				return true;
			}
	
			return base.ProcessCmdKey (ref msg, keyData);
		}
        private void VTraitmentProgressWin_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            // Stops the control's timer so it no longer ticks after the window has closed.
            vProgressBox.EndOperation();
        }

        #endregion

        #region Code généré par le Concepteur Windows Form
        /// <summary>
        /// Nettoyage des ressources utilisées.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.vProgressBox = new VProgressControl();
            this.SuspendLayout();
            // 
            // vProgressBox
            // 
            this.vProgressBox.BackColor = System.Drawing.SystemColors.Control;
            this.vProgressBox.ColorDone = System.Drawing.Color.LimeGreen;
            this.vProgressBox.ColorToDo = System.Drawing.Color.Gold;
            this.vProgressBox.ColorToDoThisStep = System.Drawing.Color.IndianRed;
            this.vProgressBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vProgressBox.Location = new System.Drawing.Point(0, 0);
            this.vProgressBox.Name = "vProgressBox";
            this.vProgressBox.PanelAttente = true;
            this.vProgressBox.PanelProgression = true;
            this.vProgressBox.ProcessTitle = "Traitement des informations";
            this.vProgressBox.ProgressStats.CurrentNbMade = 0;
            this.vProgressBox.ProgressStats.CurrentNbToDo = 1;
            this.vProgressBox.ProgressStats.CurrentStepIndex = -1;
            this.vProgressBox.Size = new System.Drawing.Size(498, 176);
            this.vProgressBox.TabIndex = 0;
            this.vToolTip.SetToolTip(this.vProgressBox, "");
            // 
            // VTraitmentProgressWin
            // 
            this.AuthorizePlugin = false;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(498, 176);
            this.ControlBox = false;
            this.Controls.Add(this.vProgressBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VTraitmentProgressWin";
            this.SauvePos = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Traitement en cours ...";
            this.vToolTip.SetToolTip(this, "");
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.VTraitmentProgressWin_FormClosed);
            this.ResumeLayout(false);

        }
        #endregion
	}
}
