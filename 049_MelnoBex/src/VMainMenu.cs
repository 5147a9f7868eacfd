using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MelnoBex
{
	/// <summary>
	/// Summary description for VMainMenu.
	/// </summary>
	public class VMainMenu : System.Windows.Forms.MainMenu
	{
	

		/// <summary>
		/// Internal layout values shared with code in the same assembly; both start at zero.
		/// </summary>
		internal int _Distance=0;
		internal int _Top=0;
		/// <summary>
		/// Menu icons are 16 pixels square, the same size VMMenuItem asks of the icon pack.
		/// </summary>
		public const int IconSize=16;
	  


		/// <summary>
		///    Couleur de la bande verticale du SubMenu // désactivée
		/// </summary>
		/// <remarks>
		///    colorBar is disabled / disabilitata
		/// </remarks>
		[Category("Comportement"),
		Description("Couleur de la barre vertical// désactivé"),
		Browsable(true)]
		public Color ColorBar
		{
			get { return _ColorBar; }
			set { _ColorBar = value; }
		}	
		private Color _ColorBar = SystemColors.Highlight;




		/// <summary>
		///    ImageList
		/// </summary>
		[Category("Comportement"),
		Description("Liste d'icone pour le menu"),
		Browsable(true)]
		public ImageList IconMenu
		{
			get { return _IconMenu; }
			set { _IconMenu=value; }
		}
		private ImageList _IconMenu=null;


		///  <summary>
		///    Menu table
		///  </summary>
		/// <remarks>
		///    <see cref="System.Windows.Forms.MainMenu.MenuItems"/> <seealso cref="System.Windows.Forms.MenuItem.MergeMenu()"/>
		/// </remarks> 
		[Category("Comportement"),
		Description("Enumeration des menus"),
		Browsable(true),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Content)]
	
		public new VMMenuItemCollection MenuItems
		{
			// This hides the base MenuItems, so callers going through a MainMenu reference still
			// get the base collection instead of this one.
			get{return IMenu; }
		}		


		private VMMenuItemCollection IMenu = null;

		public VMainMenu()
		{
			InitializeComponent();
            // The collection is built after InitializeComponent, so MenuItems returns null until
            // the constructor has finished.
            IMenu= new VMMenuItemCollection(this);
		}


		/// <summary>
		///    Finds the menu item that matches the given mnemonic character. 
		/// </summary>
		/// <param name="type">
		///    The search type.
		/// </param>
		/// <param name="value">
		///    The item index or the mnemonic character.
		/// </param>
		/// <returns>
		///   The MenuItem object as a Control
		/// </returns>
		public new VMMenuItem FindMenuItem( int type, IntPtr value)
		{
			// Returns null both when nothing matches and when the match is not a VMMenuItem.
			return base.FindMenuItem( type, value) as VMMenuItem;
		}

		/// <summary>	
		///    Extends Control.ContextMenu
		/// </summary>
	   public new VContextMenu GetContextMenu()
		{
			// Null when no context menu is found or when it is not a VContextMenu.
			return base.GetContextMenu() as VContextMenu;
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
	}
}
