using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using TemplateObjet;
using Parametre;
using utilitaires;

namespace MelnoBex
{
	public class VSplitter:System.Windows.Forms.Splitter, IUpdateIU
	{
		/// <summary>
		/// Set once the splitter is on a form, so the saved position is read only the first time.
		/// </summary>
		bool _FirstLoad = false;
		UserConfort _UserConfort = null;
		bool _ModeLecture = true;
		
		public VSplitter()
		{
			//
			// Requis pour la prise en charge du Concepteur Windows Forms
			//
			InitializeComponent();
			this.Resize += new System.EventHandler( this.VSplitter_Resize );
			this.SplitterMoved += new SplitterEventHandler( this.VSplitter_Resize );
			this.SetStyle( ControlStyles.AllPaintingInWmPaint |
				ControlStyles.DoubleBuffer |
				ControlStyles.OptimizedDoubleBuffer,true );
		}
		#region IUpdate
		/// <summary>
		/// 
		/// </summary>
		/// <param name="UserConfort">Accés aux méthodes de IUserConfort</param>
		public virtual void UpdateIU(UserConfort UserConfort)
		{
			this.Font = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre;
			VUserControl.IUpDateIUControl(this,UserConfort);

			// capture le userconfort pour s'en servir après (hint par ex., pour récupérer la foncion LoadParam)
			if(UserConfort != null)
			{
				_UserConfort = UserConfort;
				// on ne recupere la position que la premiere fois
				if (this._FirstLoad == false)
				{
					Form f = this.FindForm();
					if ( f != null )
					{
						_FirstLoad = true;
						// The saved position is read only once a form exists; UpdateIU calls made
						// before that do nothing here.
						this.SplitPosition = (int)UserConfort.LoadParam( this.Name + ".SplitPosition", this.SplitPosition );
						this._ModeLecture = false;
					}
				}
			}
		}
		#endregion
		
		#region Code généré par le Concepteur de composants
		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent() {
		}
		#endregion

		protected override void OnPaintBackground( PaintEventArgs pevent )
		{
			// The themed line is drawn only when visual themes are active; otherwise the standard
			// background is drawn.
			if ( ThemeRoutines.IsThemeActive() == 1 )
			{
				pevent.Graphics.FillRectangle( new SolidBrush( this.Parent.BackColor ), this.ClientRectangle );
				// The fill happens before the size check, so even an empty control clears its
				// background.
				if( this.ClientRectangle.Width < 1 || this.ClientRectangle.Height < 1 ) return;

				// Figure out a nice gradient rectangle based on the vertical/horizontal.
				int angle;
				int _lineSize = 2;
				int _decalPosition = 0;
				// The orientation comes from Dock: Left or Right means a vertical line centred in
				// the splitter.
				bool _VerticalSeparator = (this.Dock == DockStyle.Left || this.Dock == DockStyle.Right);

				if( _VerticalSeparator ) {
					angle = 90;
				} else {
					angle = 0;
				}

				
				Color StartCol = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurSeparateur1;
				Color EndCol   = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurSeparateur2;

				// Draws the line as gradient colors horizontally / vertically.

				LinearGradientBrush brush = new LinearGradientBrush( this.ClientRectangle, StartCol, EndCol, angle, false /*not scalable*/ );
				Pen pen = new Pen( brush, (float)_lineSize );

				Point Start = new Point();
				Point End = new Point();

				if( _VerticalSeparator )
				{
					if( _decalPosition < 1 ) {
						Start.X = this.ClientRectangle.X + ( this.ClientRectangle.Width / 2 );
					} else {
						Start.X = this.ClientRectangle.X + _decalPosition - 1;
					}
					Start.Y = this.ClientRectangle.Y;
					End.X = Start.X;
					End.Y = this.ClientRectangle.Y + this.ClientRectangle.Height;
				}
				else
				{
					Start.X = this.ClientRectangle.X;
					if( _decalPosition < 1 ) {
						Start.Y = this.ClientRectangle.Y + ( this.ClientRectangle.Height / 2 );
					} else {
						Start.Y = this.ClientRectangle.Y + _decalPosition - 1;
					}
					End.X = this.ClientRectangle.X + this.ClientRectangle.Width;
					End.Y = Start.Y;
				}
				
				pevent.Graphics.DrawLine( pen, Start, End );
			}
			else
				base.OnPaintBackground( pevent );
		}
		/// <summary>
		/// Descend la hauteur du container si le splitter depasse la fenetre
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void VSplitter_Resize(object sender, System.EventArgs e)
		{
			Form f = this.FindForm();
			if ( f == null ) return;

			if( this.Dock == DockStyle.Bottom ||
				this.Dock == DockStyle.Top )
			{
				// If the splitter extends past the form leaving less than MinExtra, the position
				// is pulled back to keep MinExtra.
				if( f.Height - this.Top < this.MinExtra )
				{
					f.SuspendLayout();
					this.SplitPosition = f.Height - this.MinExtra;
					f.ResumeLayout();
				}			
			}
			else if( this.Dock == DockStyle.Left ||
				this.Dock == DockStyle.Right )
			{
				if( f.Width - this.Left < this.MinExtra )
				{
					f.SuspendLayout();
					this.SplitPosition = f.Width - this.MinExtra;
					f.ResumeLayout();
				}
			}

			// On sauvegarde
			if ( _UserConfort != null && !_ModeLecture )
			{
				_UserConfort.SauvParam( this.Name + ".SplitPosition", SplitPosition );
			}
		}
	}
}
