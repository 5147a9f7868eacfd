using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TemplateObjet;
using Parametre;

namespace MelnoBex {
	/// <summary>
	/// Description résumée de VTabPage.
	/// </summary>
	public class VTabPage : System.Windows.Forms.TabPage, IUpdateIU {
		/// <summary>
		/// Constructeur de la classe VTabPage
		/// </summary>
		public VTabPage() {
			try {
				// The style changes and the white background apply only at run time, so the
				// designer shows the default look.
				if( !Params.DesignMode ) {
					this.SetStyle( ControlStyles.AllPaintingInWmPaint |
							ControlStyles.DoubleBuffer |
							ControlStyles.OptimizedDoubleBuffer, true );
					this.SetStyle( ControlStyles.ResizeRedraw, false );
					this.BackColor = Color.White;
				}
			} catch { }
		}
		protected override void OnPaintBackground( PaintEventArgs e ) {
			try {
				// The background is always cleared to white, whatever BackColor is.
				e.Graphics.Clear( Color.White );
			} catch { }
		}
		#region IUpdate
		/// <summary>
		/// Lect/Ecrit sur le parametres liés à l'UserControl
		/// </summary>
		/// <param name="UserConfort">Accés aux méthodes de IUserConfort</param>
		public virtual void UpdateIU( UserConfort UserConfort ) {
			try {
				if( Params.DesignMode ) return;
				this.Font = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre;
				this.ForeColor = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurText;
				VUserControl.IUpDateIUControl( this, UserConfort );
			} catch { }
		}
		/// <summary>
		/// supprime un onglet du tabControl 
		/// </summary>
		/// <param name="TabControl"></param>
		public void Hide( System.Windows.Forms.TabControl TabControl ) {
			try {
				if( Params.DesignMode ) return;
				// Removing a page that is already absent does nothing, so Hide can be called
				// repeatedly.
				if( TabControl.TabPages.Contains( this ) == true ) {
					TabControl.TabPages.Remove( this );
				}
			} catch { }
		}
		/// <summary>
		/// ajoute un onglet du tabControl 
		/// </summary>
		/// <param name="TabControl"></param>
		public void Show( System.Windows.Forms.TabControl TabControl ) {
			try {
				if( Params.DesignMode ) return;
				if( TabControl.TabPages.Contains( this ) == false ) {
					TabControl.TabPages.Add( this );
				}
			} catch { }
		}
		/// <summary>
		/// Ajout d'un onglet à un index donné du tabControl 
		/// </summary>
		/// <param name="TabControl"></param>
		/// <param name="Index"></param>
		public void Show( System.Windows.Forms.TabControl TabControl, int Index ) {
			try {
				if( Params.DesignMode ) return;
				// An index past the end is clamped, so the page is appended instead of throwing.
				if( Index > TabControl.TabPages.Count ) Index = TabControl.TabPages.Count;
				int ast = TabControl.TabPages.IndexOf( this );
				if( ast < 0 ) {
					// Pas présent, on peut le mettre
					TabControl.TabPages.Insert( Index, this );
				} else if( Index != ast ) {
					// Seulement si il n'est pas au bonne endroit
					TabControl.TabPages.Remove( this );
					// After Remove, the count has dropped by one, so the index is clamped again
					// before Insert.
					if( Index > TabControl.TabPages.Count ) Index = TabControl.TabPages.Count;
					TabControl.TabPages.Insert( Index, this );
				}
			} catch { }
		}
		#endregion
	} // end of class VTabPage
} // end of namespace MelnoBex
