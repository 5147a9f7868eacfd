/*
 * Draws one separator line across the control, horizontal or vertical, either with a two-color
 * gradient pen or as an etched 3D edge. The properties only store appearance values, and most
 * setters call Invalidate so the next OnPaint picks them up. OnPaint computes the line's endpoints
 * from the client rectangle and the pixel offset, then resolves the colors: theme substitution, an
 * optional swap and the disabled look. It then draws the line. OnResize forces a repaint because a
 * centered line moves when the control's size changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using utilitaires;
using System.Drawing.Drawing2D;
using System.Drawing.Design;

namespace MelnoBex {
	/// <summary>
	/// User control Zalvaren Séparateur
	/// </summary>
	public class VSeparator : MelnoBex.VUserControl {
		/// <summary>
		/// Chooses the drawing path in OnPaint: true uses the gradient pen, false the etched
		/// border.
		/// </summary>
		private bool _Degrade = true;
		/// <summary>
		/// Pen width in pixels, used only on the gradient path.
		/// </summary>
		private int lineSize = 2;

		private bool isVerticalLine;
		/// <summary>
		/// SystemColors.Control acts as "not set": at runtime OnPaint replaces it with the theme's
		/// separator color.
		/// </summary>
		private Color _ColorFrom = SystemColors.Control;
		private Color _ColorTo = SystemColors.Control;
		/// <summary>
		/// Zero or negative centers the line; a positive n puts it at pixel n - 1, so 1 means the
		/// first row or column.
		/// </summary>
		private int decalPosition;
		private bool mayInverseColors = false;

		[Description( "Dégradé" )]
		[Category( "Apparence" )]
		[Browsable( true )]
		[DefaultValue( true )]
		public bool Degrade {
			get {
				return this._Degrade;
			}
			set {
				this._Degrade = value;
			}
		}

		/// <summary>
		/// Width in pixel of the line's separator
		/// </summary>
		[Description( "Largeur en pixel du séparateur" )]
		[Category( "Apparence" )]
		[Browsable( true )]
		[DefaultValue( 2 )]
		public int LineWidth {
			get {
				return this.lineSize;
			}
			set {
				this.lineSize = value;
				this.Invalidate();
			}
		}


		/// <summary>
		/// Defines wether the separator is a vertical line or an horizontal ("classic") one.
		/// </summary>
		[Description( "Le séparateur est-il une ligne verticale plutôt qu'horizontale ?" )]
		[Category( "Apparence" )]
		[Browsable( true )]
		[DefaultValue( false )]
		public bool VerticalSeparator {
			get {
				return this.isVerticalLine;
			}
			set {
				this.isVerticalLine = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Gets/Sets the position where to draw the separator. If you define it to positive value, 
		/// the separator will be drawn at this position, so pass 0 for centering it.
		/// </summary>
		[Description( "Décalage de pixels (+1) avant début de la ligne, laissez 0 pour centrer dans le control" )]
		[Category( "Apparence" )]
		[Browsable( true )]
		[DefaultValue( 0 )]
		public int PixelDecalage {
			get {
				return this.decalPosition;
			}
			set {
				this.decalPosition = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Inverser le dégradé de Start/End colors
		/// </summary>
		[Description( "Inverser le dégradé de couleurs" )]
		[Category( "Dégradé de couleurs" )]
		[Browsable( true )]
		[DefaultValue( false )]
		public bool InverseColor {
			get {
				return this.mayInverseColors;
			}
			set {
				this.mayInverseColors = value;
				this.Invalidate();
			}
		}

		[Description( "Couleur 1" )]
		[Category( "Dégradé de couleurs" )]
		[Browsable( true )]
		[DefaultValue( false )]
		public Color ColorStart {
			get {
				return this._ColorFrom;
			}
			set {
				this._ColorFrom = value;
				this.Invalidate();
			}
		}

		[Description( "Couleur 1" )]
		[Category( "Dégradé de couleurs" )]
		[Browsable( true )]
		[DefaultValue( false )]
		public Color ColorEnd {
			get {
				return this._ColorTo;
			}
			set {
				this._ColorTo = value;
				this.Invalidate();
			}
		}

		public VSeparator() {
			this.SetStyle( ControlStyles.UserPaint |
				ControlStyles.SupportsTransparentBackColor |
				ControlStyles.DoubleBuffer |
				ControlStyles.OptimizedDoubleBuffer, true );

			this.TabStop = false;
		}


		protected override void OnPaint( PaintEventArgs e ) {
			// A zero-width or zero-height rectangle would make the LinearGradientBrush constructor
			// throw, so nothing is painted.
			if( this.ClientRectangle.Width < 1 || this.ClientRectangle.Height < 1 ) return;

			// Figure out a nice gradient rectangle based on the vertical/horizontal.
			int angle;
			// The gradient runs along the line: 90 degrees goes top to bottom for a vertical line,
			// 0 goes left to right for a horizontal one.
			if( this.isVerticalLine ) {
				angle = 90;
			} else {
				angle = 0;
			}

			Point Start = new Point();
			Point End = new Point();

			if( this.isVerticalLine ) {
				// Example: client width 10 with offset 0 gives X = 5; offset 3 gives X = 2.
				if( this.decalPosition < 1 ) {
					Start.X = this.ClientRectangle.X + ( this.ClientRectangle.Width / 2 );
				} else {
					Start.X = this.ClientRectangle.X + this.decalPosition - 1;
				}
				Start.Y = this.ClientRectangle.Y;
				End.X = Start.X;
				End.Y = this.ClientRectangle.Y + this.ClientRectangle.Height;
			} else {
				Start.X = this.ClientRectangle.X;
				if( this.decalPosition < 1 ) {
					Start.Y = this.ClientRectangle.Y + ( this.ClientRectangle.Height / 2 );
				} else {
					Start.Y = this.ClientRectangle.Y + this.decalPosition - 1;
				}
				End.X = this.ClientRectangle.X + this.ClientRectangle.Width;
				End.Y = Start.Y;
			}

			if( this._Degrade ) {
				// Draws the line as gradient colors horizontally/vertically.
				Color StartCol = this._ColorFrom;
				Color EndCol = this._ColorTo;

				// Substitution happens only outside design mode and when user parameters are
				// loaded, so the designer shows the plain control color.
				if( StartCol == SystemColors.Control &&
					!Parametre.Params.DesignMode &&
					Parametre.CurrentUser.Params != null )
					StartCol = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurSeparateur1;

				if( EndCol == SystemColors.Control &&
					!Parametre.Params.DesignMode &&
					Parametre.CurrentUser.Params != null )
					EndCol = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurSeparateur2;

				if( mayInverseColors ) {
					Color tmpColor = StartCol;
					StartCol = EndCol;
					EndCol = tmpColor;
				}

				// Applied after substitution and swap, so the transform works on the final pair of
				// colors.
				if( !this.Enabled ) {
					StartCol = Drawsplus.HLS_Transform( StartCol, 0, -100 );
					EndCol = Drawsplus.HLS_Transform( EndCol, 0, -100 );
				}

				// EndCol is passed as the first color, so the gradient starts with EndCol at the
				// left or top edge and ends with StartCol; the last argument keeps the angle from
				// being scaled by the rectangle.
				LinearGradientBrush brush = new LinearGradientBrush( this.ClientRectangle, EndCol, StartCol, angle, false /*not scalable*/
				 );
				Pen pen = new Pen( brush, ( float )this.lineSize );

				e.Graphics.DrawLine( pen, Start, End );
			} else {
				// The rectangle is built from the two endpoints, so for a horizontal line it has
				// zero height and only its top edge is drawn, as an etched line at Start.Y;
				// LineWidth and the colors play no part here.
				System.Windows.Forms.ControlPaint.DrawBorder3D( e.Graphics, new Rectangle( Start.X, Start.Y, End.X - Start.X, End.Y - Start.Y ), System.Windows.Forms.Border3DStyle.Etched, System.Windows.Forms.Border3DSide.Top );
			}

			// Called after the line is drawn so Paint subscribers draw on top of it.
			base.OnPaint( e );
		}

		protected override void OnResize( System.EventArgs e ) {
			base.OnResize( e );
			// Needed because the line position and the gradient rectangle both depend on the
			// client size.
			this.Invalidate();
		}

		#region Designer generated code
		private void InitializeComponent() {
		}
		#endregion
	} // class
} // namespace
