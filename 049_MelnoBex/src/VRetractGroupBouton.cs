/*
 * Holds the text, icon-pack image and enabled state of one button entry so they can be set before
 * any VButton exists. SetBouton later copies them onto a VButton, fixes its icon size to 16 and
 * routes that button's clicks to this component's Click event. Once a button is attached, the
 * Text, ImageFromIconPack and Enabled setters write through to it as well as to the stored fields.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MelnoBex
{
	/// <summary>
	/// Description résumée de VRetractGroupBouton.
	/// </summary>
	public class VRetractGroupBouton: System.ComponentModel.Component
	{
		public string Text
		{
			get{return _Text;}
			set
			{
				// The field is always updated, so a later SetBouton still applies the latest text;
				// the image and enabled setters follow the same rule.
				_Text=value;
				if(_Button!=null)
					_Button.Text=value;
			}		
		}
		//---------------------------------------------------------
		private string _Text="";
		//---------------------------------------------------------
		public Point Location {get{if(_Button!=null) return _Button.Location;return new Point();}}
		//---------------------------------------------------------
		public string ImageFromIconPack
		{
			get{return _ImageFromIconPack;}
			set
			{
				_ImageFromIconPack=value;
				if(_Button!=null)
					_Button.ImageFromIconPack=value;
			}		
		}
		//---------------------------------------------------------
		private string _ImageFromIconPack="";
		//---------------------------------------------------------
		[Browsable(true),Description("Se produit au click sur le bouton"),Category("Comportement")]
		public event System.EventHandler Click=null;
		//---------------------------------------------------------
		public bool Enabled
		{
			// Until a button is attached, an Enabled value set earlier is kept and copied at attachment.
			get{if(_Button!=null) return _Button.Enabled; return  _Enabled.GetValueOrDefault();}
			// Storing into the nullable field marks the value as explicitly set, and SetBouton
			// overrides the button's own Enabled only in that case; with nothing set and no
			// button, the getter reports false.
			set{_Enabled=value; if(_Button!=null) _Button.Enabled=value;}
		}
		//---------------------------------------------------------
		private bool? _Enabled=null;
		//---------------------------------------------------------
		private VButton _Button=null;
		//----------------------------------------------------------------
		public VRetractGroupBouton():base()
		{
		}
		//----------------------------------------------------------------
		public VRetractGroupBouton(string Text)
		{
			_Text=Text;
		}
		//----------------------------------------------------------------
		public VRetractGroupBouton(string Text,string ImageFromIconPack)
		{
			_Text=Text;
			_ImageFromIconPack=ImageFromIconPack;
		}
		//----------------------------------------------------------------
		public VRetractGroupBouton(string Text,string ImageFromIconPack,EventHandler Click)
		{
			_Text=Text;
			_ImageFromIconPack=ImageFromIconPack;
			this.Click=Click;
		}

		//----------------------------------------------------------------
		internal void SetBouton(VButton Button)
		{
			// The button's clicks are forwarded to the current Click subscribers.
			Button.Click+=new EventHandler(Button_Click);
			if(_Enabled.HasValue)
				Button.Enabled=_Enabled.Value;
			Button.Text=_Text;
			Button.ImageFromIconPack=_ImageFromIconPack;
			Button.IconSize=16;
			// The reference is stored only after the button is configured; from then on the
			// Enabled and Location getters read from the button.
			_Button=Button;
		}
		//----------------------------------------------------------------
		private void Button_Click(object sender,EventArgs e)
		{
			// Copying the delegate to a local before the null test keeps the tested value and the
			// invoked value the same; the sender passed on is the VButton, not this component.
			EventHandler handler=Click;
			if(handler!=null)
				handler(sender,e);
		}

	}
}
