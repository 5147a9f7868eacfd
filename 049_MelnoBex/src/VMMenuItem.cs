using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MelnoBex
{
	/// <summary>
	///    Extended menu item
	/// </summary>
	public class VMMenuItem : VBaseMenuItem
	{
		#region variables
		/// <summary>
		///    Image
		/// </summary>
			private System.Drawing.Image image=null;
		#endregion variables


		#region tag
		/// <summary>
		///    index IconList IconPack
		/// </summary>
		private string iconPackImg;

		#endregion tag

		#region propriétés


		/// <summary>
		///    Retourne ou définit l'index de l'icone parmi les icônes de 16 x 16
		/// </summary>
		[Description("index de l'icone"),
		Browsable(true),
		DefaultValue(-1)]
		public int IndexIcon
		{
			get { return indexIcon; }
			set { indexIcon = value; }
		}

		/// <summary>
		///    Image
		/// </summary>
		[Description("Image"),
		Browsable(true),
		DefaultValue(-1)]
		public System.Drawing.Image Image
		{
			get { return image; }
			set { image = value; }
		}

		/// <summary>
		///    Image dans l'IconPack
		/// </summary>
		[Editor(typeof(MelnoBex.Designers.LoadPackImageDesigner),typeof(System.Drawing.Design.UITypeEditor)), 
		Category("Apparence"), 
		Description("Image puisée dans l'IconPack"), 
		Browsable(true), DefaultValue("")]
		public string ImageFromIconPack
		{
			get
			{
				return iconPackImg;
			}
			set
			{
				iconPackImg=value;
				// A null or blank name leaves Image as it was instead of clearing it.
				if(iconPackImg!=null)
				{				
					if(iconPackImg.Trim()!="")
					{
						// At design time the pack is not read and Image is set to null; only at
						// run time is the 16-pixel image loaded.
						if(Parametre.Params.DesignMode==true)
						{
							Image = null;
						}
						else
						{
							Image=LoadResources.LoadPack.Images(iconPackImg,16);
						}
					}
				}			
			}
		}



		/// <summary>
		///     Case cocher
		/// </summary>
		[Description("Active la case cocher ou l'option radio"),
		Browsable(true),
		DefaultValue(false)]
		public bool ActiveChecked
		{
			get { return activeChecked; }
			set { activeChecked = value; }
		}
		
		private bool activeChecked=false;

		/// <summary>
		///    Menu
		/// </summary>
		private VMMenuItemCollection IMenu=null;
		
		/// <summary>
		///    Retourne ou définit l'index de l'icone parmi les icônes de 16 x 16
		/// </summary>
		private int indexIcon = -1;
		#endregion propriétés

		#region création 
		/// <summary>
		///    Création
		/// </summary>
		public VMMenuItem()
		{
			IMenu = new VMMenuItemCollection( this);
			// Every constructor sets OwnerDraw, so measuring and drawing are always left to the
			// owner-draw handlers.
			OwnerDraw=true;
		}
	
		/// <summary>
		///    Création
		/// </summary>
		public VMMenuItem(string text)  :base( text)
		{
			IMenu = new VMMenuItemCollection( this);
			OwnerDraw=true;
		}
		/// <summary>
		///    Création
		/// </summary>
		public VMMenuItem(string text,System.EventHandler onClick) :  base( text,onClick)
		{
			IMenu = new VMMenuItemCollection( this);
			OwnerDraw=true;
		}

		/// <summary>
		///    Création
		/// </summary>
		public VMMenuItem(string text,System.EventHandler onClick,Shortcut shortcut) : base( text,onClick,shortcut)
		{	
			IMenu = new VMMenuItemCollection( this);
			OwnerDraw=true;
		}
		/// <summary>
		/// Disposing empties the linked menu's items and breaks the link, but only when the
		/// collection has a menu set.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && IMenu._Menu!=null) 
			{
				IMenu._Menu.MenuItems.Clear() ;
				IMenu._Menu = null;
			}
			base.Dispose(disposing);
		}
		#endregion création

		#region Menu item collection
		
		/// <summary>
		///    Enumère les sous menus
		/// </summary>
		[Category("Comportement"),
		Description("Enumeration des menus"),
		Browsable(true),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Content)]
		public virtual new VMMenuItemCollection MenuItems
		{
			// Hides the base MenuItems; sub-items added through a plain MenuItem reference bypass
			// this collection.
			get{return IMenu; }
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
		///    The MenuItem object as control
		/// <br></br>  null if not found
		/// </returns>
		public new VMMenuItem FindMenuItem( int type, IntPtr value)
		{
			return base.FindMenuItem( type, value) as VMMenuItem;
		}
		/// <summary>	
		///    Extends Control.ContextMenu
		/// </summary>
		public new VContextMenu GetContextMenu()
		{
			return base.GetContextMenu() as VContextMenu;
		}
		/// <summary>	
		///    Extends Control.MainMenu
		/// </summary>
		public new VMainMenu GetMainMenu()
		{
			return base.GetMainMenu() as VMainMenu;
		}
		#endregion Menu item collection	
		#region event
		/// <summary>
		///    Raises the MeasureItem event.
		/// </summary>
		/// <param name="e">
		///    Event data
		/// </param>
		public void PaintOnMeasureItem( System.Windows.Forms.MeasureItemEventArgs e)
		{
			// Public bridge so that code outside the item can run the protected base measuring,
			// which raises MeasureItem.
			base.OnMeasureItem( e);
		}
				
		/// <summary>
		///    Raises the DrawItem event.</summary>
		/// <param name="e">
		///    Event data
		/// </param>
		public void PaintOnDrawItem( System.Windows.Forms.DrawItemEventArgs e)
		{
			// Public bridge to the protected base drawing, which raises DrawItem for owner-drawn
			// items.
			base.OnDrawItem( e);
		}
		#endregion event

	}
}
