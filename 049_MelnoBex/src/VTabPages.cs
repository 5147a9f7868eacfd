using System;
using System.Windows.Forms;

namespace MelnoBex {
	/// <summary>
	/// Collection TabPages utilisable dans le designer
	/// </summary>
	public class VTabPages : System.Windows.Forms.TabControl.TabPageCollection {
		/// <summary>
		/// The owner can be null; the theming below is skipped in that case.
		/// </summary>
		private TabControl _Owner = null;
		/// <summary>
		/// Constructeur de la class VTabPages
		/// </summary>
		/// <param name="Owner"></param>
		public VTabPages( TabControl Owner )
			: base( Owner ) {
			_Owner = Owner;
		}
		/// <summary>
		/// Retourne le VTabPage à l'index donné
		/// </summary>
		public virtual new VTabPage this[int index] {
			get {
				// Returns null for a page at that index that is not a VTabPage.
				return base[index] as VTabPage;
			}
		}

		/// <summary>
		/// Ajoute un TabPage
		/// </summary>
		public new void Add( TabPage TabPage ) {
			base.Add( TabPage );
			// Pages added while the owner is visible get themed at once. Pages added while hidden
			// wait for the next UpdateIU.
			if( _Owner != null && _Owner.Visible == true ) {
				if( TabPage is TemplateObjet.IUpdateIU ) {
					TemplateObjet.IUserConfort FenParent = TabPage.FindForm() as TemplateObjet.IUserConfort;
					if( FenParent != null ) ( TabPage as TemplateObjet.IUpdateIU ).UpdateIU( FenParent.UserConfort );
				}
			}
		}
		/// <summary>
		/// Ajoute des TabPages
		/// </summary>
		public new void AddRange( TabPage[] TabPage ) {
			base.AddRange( TabPage );
			if( _Owner != null && _Owner.Visible == true ) {
				foreach( TabPage tp in TabPage ) {
					if( tp is TemplateObjet.IUpdateIU ) {
						TemplateObjet.IUserConfort FenParent = tp.FindForm() as TemplateObjet.IUserConfort;
						if( FenParent != null ) ( tp as TemplateObjet.IUpdateIU ).UpdateIU( FenParent.UserConfort );
					}
				}
			}
		}
		/// <summary>
		/// Insère un TabPage
		/// </summary>
		public new void Insert( int Index, TabPage TabPage ) {
			base.Insert( Index, TabPage );
			if( _Owner != null && _Owner.Visible == true ) {
				if( TabPage is TemplateObjet.IUpdateIU ) {
					TemplateObjet.IUserConfort FenParent = TabPage.FindForm() as TemplateObjet.IUserConfort;
					if( FenParent != null ) ( TabPage as TemplateObjet.IUpdateIU ).UpdateIU( FenParent.UserConfort );
				}
			}
		}

	} // end of class VTabPages
} // end of namespace MelnoBex
