using AvForm;
using System.Windows.Forms;

namespace IMailer
{
	/// <summary>
	/// Summary description for Annuaire.
	/// </summary>
	public class Annuaire : AvForm.VForm
	{
		/// <summary>
		/// Holds components owned by this form so that Dispose can release them.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private AnnuaireCtrl annuaireCtrl1;

		#region Constructor & destructor

		/// <summary>
		/// Tool window hosting the address-book control. The control is anchored on all four sides,
		/// so it grows with the window, and it returns at most 2000 answers.
		/// </summary>
		public Annuaire()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			// Managed components are released only on an explicit dispose, not during
			// finalization.
			if (disposing && components != null) 
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Code généré par le Concepteur Windows Form
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.annuaireCtrl1 = new IMailer.AnnuaireCtrl();
			this.SuspendLayout();
			// 
			// annuaireCtrl1
			// 
			this.annuaireCtrl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.annuaireCtrl1.BackColor = System.Drawing.SystemColors.Control;
			this.annuaireCtrl1.Location = new System.Drawing.Point( 4, 8 );
			this.annuaireCtrl1.Name = "annuaireCtrl1";
			this.annuaireCtrl1.NbMaxAnswer = 2000;
			this.annuaireCtrl1.Size = new System.Drawing.Size( 289, 354 );
			this.annuaireCtrl1.TabIndex = 0;
			this.vToolTip.SetToolTip( this.annuaireCtrl1, "" );
			// 
			// Annuaire
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 299, 368 );
			this.Controls.Add( this.annuaireCtrl1 );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MinimumSize = new System.Drawing.Size( 307, 394 );
			this.Name = "Annuaire";
			this.Text = "Annuaire";
			this.vToolTip.SetToolTip( this, "" );
			this.ResumeLayout( false );

		}
		#endregion
	}
}
