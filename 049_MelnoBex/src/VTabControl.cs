/*
 * A tab control whose TabPages property returns a VTabPages collection. UpdateIU applies the user
 * theme and passes it on to each VTabPage, and Ctrl+Shift+PageUp/PageDown cycle through the tabs,
 * wrapping at both ends.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TemplateObjet;
using Parametre;

namespace MelnoBex
{
	/// <summary>
	/// Description résumée de VTabControl.
	/// </summary>
	public class VTabControl : System.Windows.Forms.TabControl, IUpdateIU
	{
		private System.ComponentModel.Container components = null;
		VTabPages _ITabPages = null;

		[DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
		[Description( "Enumeration des Tabs" )]
		[Category( "Comportement" )]
		[Browsable( true )]
		public new VTabPages TabPages {
			get {
				return _ITabPages;
			}
		}

		/// <summary>
		/// Constructeur d'un VTabControl
		/// </summary>
		public VTabControl()
		{
			// Réduction du scintillement d'un OnPaint
			this.SetStyle( ControlStyles.DoubleBuffer | 
				ControlStyles.OptimizedDoubleBuffer, true );
			this.SetStyle( ControlStyles.ResizeRedraw, false );
			
			// If the base collection is not already a VTabPages, a new VTabPages bound to this
			// control is made; its Add, AddRange and Insert run UpdateIU on pages added while the
			// control is visible.
			_ITabPages = base.TabPages as VTabPages;
			if (_ITabPages ==null)
				_ITabPages = new VTabPages( this );
			
			InitializeComponent();
		}

		/// <summary>
		/// Libération des ressources utilisées.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if( disposing ) {
				if (components != null) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
		}
		#region IUpdate

		/// <summary>
		/// Lect/Ecrit sur le parametres liés à l'UserControl+ Enfant
		/// </summary>
		/// <param name="UserConfort">Accés aux méthodes de IUserConfort</param>
		public virtual void UpdateIU( UserConfort UserConfort ) {

			// Nothing is themed in design mode, without user parameters, or without a theme font.
			if( Params.DesignMode || Parametre.CurrentUser.Params == null) return;

			if( Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre == null )
				return;

			
			this.ForeColor = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurText;
			// Reads Parent.BackColor, so a parent is expected.
			this.BackColor = this.Parent.BackColor;
			this.Font = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre;
			// Pages that are not a VTabPage keep their current look.
			foreach (TabPage t in _ITabPages)
			{
				VTabPage t2 = t as VTabPage;
				if (t2 != null)
				{
					t2.Font = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre;
					t2.UpdateIU( UserConfort );
				}
			}
		}
		#endregion
		/// <summary>
		/// Process CTRL+SHIFT+PAGE UP / CTRL+SHIFT+PAGE DOWN control shortcuts
		/// </summary>
		protected override bool ProcessCmdKey( ref Message msg, Keys keyData ) {
			switch( keyData ) {
				// PageUp moves to the next tab and wraps from the last to the first: with 3 tabs,
				// index 2 goes to 0.
				case Keys.Control | Keys.Shift | Keys.PageUp: {
						if( this.TabCount > 0 ) {
							if( this.SelectedIndex < this.TabCount - 1 ) {
								this.SelectedIndex++;
							} else {
								this.SelectedIndex = 0;
							}
						}
						// Returns true even when there are no tabs, so the key combination is
						// always reported as handled.
						return true;
					}
				// PageDown goes back one tab, wrapping from the first to the last: with 3 tabs,
				// index 0 goes to 2.
				case Keys.Control | Keys.Shift | Keys.PageDown: {
						if( this.TabCount > 0 ) {
							if( this.SelectedIndex > 0 ) {
								this.SelectedIndex--;
							} else {
								this.SelectedIndex = this.TabCount - 1;
							}
						}
						return true;
					}
				default:
					return base.ProcessCmdKey( ref msg, keyData );
			}
		}
	}

}
