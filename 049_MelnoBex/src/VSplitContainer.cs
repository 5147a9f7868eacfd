/*
 * A split container that saves and restores its orientation and splitter position through a
 * UserConfort object, using keys prefixed with the control's Name. It also offers a right-click
 * menu for 25/50/75% splits, an orientation swap and a save toggle, and paints a gradient line on
 * the splitter. UpdateIU applies the theme, calls SauvOrientationPos to capture the UserConfort
 * and restore the stored layout, updates both panels, and then clears _ModeLecture. After that,
 * every size change of the container or a panel writes the orientation, the absolute distance and
 * the distance as a fraction of the size. Before that, size changes retry the restore instead,
 * guarded by _ReEntrance.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using TemplateObjet;
using Parametre;
using MelnoBex.Block;

namespace MelnoBex {
	/// <summary>
	/// Description résumée de VSplitContainer.
	/// </summary>
	public class VSplitContainer : System.Windows.Forms.SplitContainer, IUpdateIU {
		/// <summary>
		/// Captured by SauvOrientationPos; while it is null, nothing is saved.
		/// </summary>
		UserConfort _UserConfort = null;
		bool _SavOrientation = true;
		bool _Action = true;
		Pen _Pen = null;
		private VContextMenu vContextMenu1;
		private VMenuItem vMenuItem1;
		private VMenuItem vMenuItem2;
		private VMenuItem vMenuItem3;
		private VMenuItem vMenuItem7;
		private VMenuItem vMenuItem6;
		private VMenuItem vMenuItem5;
		private VMenuItem vMenuItem4;
		/// <summary>
		/// True until UpdateIU finishes; while true, size changes trigger a restore attempt instead
		/// of a save.
		/// </summary>
		protected bool _ModeLecture = true;
		bool _FirstLoad = false;
		/// <summary>
		/// Set for the whole of SauvOrientationPos so the size changes it causes do not call it
		/// again through Panel_SizeChanged.
		/// </summary>
		bool _ReEntrance = false;

		/// <summary>
		/// Autorise la modification de l'orientation
		/// </summary>
		[Description( "Autorise la modification de l'orientation" )]
		[Category( "VSplitContainer" )]
		[Browsable( true )]
		[DefaultValue( true )]
		public bool Action {
			get {
				return _Action;
			}
			// Read only when the context menu opens and during a restore, so a change takes effect
			// from the next of those.
			set {
				_Action = value;
			}

		}

		/// <summary>
		/// The setter persists the flag only once a UserConfort is captured and UpdateIU has
		/// finished; turning it on also saves the current layout at once.
		/// </summary>
		[Description( "Sauvegarde de l'orientation du SplitContainer" )]
		[Category( "VSplitContainer" )]
		[Browsable( true )]
		[DefaultValue( true )]
		public bool SavOrientation {
			get {
				return _SavOrientation;
			}
			set {
				_SavOrientation = value;
				if( _UserConfort != null && !_ModeLecture ) {
					// Keys are prefixed with the control Name, so containers with the same Name
					// share stored values.
					_UserConfort.SauvParam( this.Name + ".SavOrientation", value );
					if( value )
						Panel_SizeChanged( this, EventArgs.Empty );
				}
			}

		}

		public VSplitContainer() {
			//
			// Requis pour la prise en charge du Concepteur Windows Forms
			//
			InitializeComponent();

			this.vMenuItem1.Click += delegate ( System.Object sender, System.EventArgs e ) {
				// Change orientation
				this.SuspendLayout();
				// The distance is first set to half the width while still horizontal; if that
				// value does not fit along the current height the setter throws, and the catch
				// switches orientation before setting it. Example: Width 800, Height 300: 400 does
				// not fit, so the catch path runs.
				if( this.Orientation == System.Windows.Forms.Orientation.Horizontal ) {
					try {
						this.SplitterDistance = this.Width / 2;
						this.Orientation = System.Windows.Forms.Orientation.Vertical;
						this.SplitterDistance = this.Width / 2;
					} catch {
						this.Orientation = System.Windows.Forms.Orientation.Vertical;
						this.SplitterDistance = this.Width / 2;
					}
				} else {
					try {
						this.SplitterDistance = this.Height / 2;
						this.Orientation = System.Windows.Forms.Orientation.Horizontal;
						this.SplitterDistance = this.Height / 2;
					} catch {
						this.Orientation = System.Windows.Forms.Orientation.Horizontal;
						this.SplitterDistance = this.Height / 2;
					}
				}
				this.ResumeLayout();
			};
			// Goes through the SavOrientation property so the new value is persisted.
			this.vMenuItem3.Click += delegate ( System.Object sender, System.EventArgs e ) {
				// Changement d'état sauvgarde orientation
				this.SavOrientation = !this._SavOrientation;
			};
			// The distance is measured along Width when Vertical and along Height when Horizontal;
			// Convert.ToInt32 rounds halves to even, so 0.25 × 10 = 2.5 gives 2.
			this.vMenuItem7.Click += delegate ( System.Object sender, System.EventArgs e ) {
				this.SplitterDistance = Convert.ToInt32( 0.25 * ( this.Orientation == System.Windows.Forms.Orientation.Vertical ? this.Width : this.Height ) );
			};
			this.vMenuItem6.Click += delegate ( System.Object sender, System.EventArgs e ) {
				this.SplitterDistance = Convert.ToInt32( 0.5 * ( this.Orientation == System.Windows.Forms.Orientation.Vertical ? this.Width : this.Height ) );
			};
			this.vMenuItem5.Click += delegate ( System.Object sender, System.EventArgs e ) {
				this.SplitterDistance = Convert.ToInt32( 0.75 * ( this.Orientation == System.Windows.Forms.Orientation.Vertical ? this.Width : this.Height ) );
			};

			this.DoubleBuffered = true; // Pour éviter les scintillements
			this.ResizeRedraw = false;// Pour éviter les scintillements
			// All three events share one handler, so panel size changes (including splitter moves)
			// and container resizes each save or restore the layout.
			this.Panel1.SizeChanged += new EventHandler( Panel_SizeChanged );
			this.Panel2.SizeChanged += new EventHandler( Panel_SizeChanged );
			this.SizeChanged += new EventHandler( Panel_SizeChanged );
			this.SetStyle( ControlStyles.UserPaint |
							ControlStyles.AllPaintingInWmPaint |
							ControlStyles.DoubleBuffer |
							ControlStyles.OptimizedDoubleBuffer, true );
			// With ResizeRedraw off, Panel_SizeChanged invalidates explicitly instead.
			this.SetStyle( ControlStyles.ResizeRedraw, false );
		}

		/// <summary>
		/// Only a movable splitter gets the line: a 1-pixel gradient from MetroColor.FondFoncer()
		/// to the theme background through the middle of the splitter bar. Example: vertical,
		/// distance 200, splitter width 4, line at x = 202.
		/// </summary>
		protected override void OnPaint( PaintEventArgs e ) {
			base.OnPaint( e );
			// Draw the splitter if the SplitterFixed == false
			if( !this.IsSplitterFixed ) {
				if( Orientation == System.Windows.Forms.Orientation.Vertical ) {
					_Pen = new Pen( new LinearGradientBrush( new Point( SplitterDistance + ( SplitterWidth / 2 ), 0 ), new Point( SplitterDistance + ( SplitterWidth / 2 ), this.Height ), MetroColor.FondFoncer(), Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond1 ), 1 );
					e.Graphics.DrawLine( _Pen, SplitterDistance + ( SplitterWidth / 2 ), 0, SplitterDistance + ( SplitterWidth / 2 ), this.Height );
				} else {
					_Pen = new Pen( new LinearGradientBrush( new Point( 0, SplitterDistance + ( SplitterWidth / 2 ) ), new Point( this.Width, SplitterDistance + ( SplitterWidth / 2 ) ), MetroColor.FondFoncer(), Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond1 ), 1 );
					e.Graphics.DrawLine( _Pen, 0, SplitterDistance + ( SplitterWidth / 2 ), this.Width, SplitterDistance + ( SplitterWidth / 2 ) );
				}
			}
		}

		private void Panel_SizeChanged( object sender, EventArgs e ) {
			// Saves only after UpdateIU has run, with a captured UserConfort, and while the
			// control is visible.
			if( _UserConfort != null && !_ModeLecture && Visible ) {
				// Enregistrement
				_UserConfort.SauvParam( this.Name + ".Orientation", ( int )this.Orientation );
				_UserConfort.SauvParam( this.Name + ".SplitterDistance", this.SplitterDistance );
				int TailleMax = 0;
				if( this.Orientation == Orientation.Horizontal ) {
					TailleMax = this.Height;
				} else {
					TailleMax = this.Width;
				}
				// Ratio example: Horizontal, Height 400, distance 100 stores 0.25;
				// SauvOrientationPos later multiplies it by the current size.
				_UserConfort.SauvParam( this.Name + ".SplitterDistanceP100", ( double )this.SplitterDistance / ( double )TailleMax );
			} else {
				if( !_ReEntrance ) {
					// Spike pour résoudre un problème d'ordonnancement 
					// lors du changement d'état de Visible à traitement du évennement SizeChanged qd remt enregistrement sollicité
					SauvOrientationPos( _UserConfort );
				}
			}
			// Redraws the splitter line, since ResizeRedraw is off.
			this.Invalidate();
		}

		/// <summary>
		/// Builds the context menu: 25%, 50%, 75%, a "-" item, orientation change, another "-" item
		/// and the checkable save toggle; MouseDown opens it.
		/// </summary>
		private void InitializeComponent() {
			this.vContextMenu1 = new MelnoBex.VContextMenu();
			this.vMenuItem7 = new MelnoBex.VMenuItem();
			this.vMenuItem6 = new MelnoBex.VMenuItem();
			this.vMenuItem5 = new MelnoBex.VMenuItem();
			this.vMenuItem4 = new MelnoBex.VMenuItem();
			this.vMenuItem1 = new MelnoBex.VMenuItem();
			this.vMenuItem2 = new MelnoBex.VMenuItem();
			this.vMenuItem3 = new MelnoBex.VMenuItem();
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();
			// 
			// vContextMenu1
			// 
			this.vContextMenu1.ColorBar = System.Drawing.SystemColors.Highlight;
			this.vContextMenu1.IconMenu = null;
			this.vContextMenu1.MenuItems.AddRange(new MelnoBex.VMenuItem[] {
            this.vMenuItem7,
            this.vMenuItem6,
            this.vMenuItem5,
            this.vMenuItem4,
            this.vMenuItem1,
            this.vMenuItem2,
            this.vMenuItem3});
			this.vContextMenu1.Popup += new System.EventHandler(this.vContextMenu1_Popup);
			// 
			// vMenuItem7
			// 
			this.vMenuItem7.Image = null;
			this.vMenuItem7.ImageFromIconPack = null;
			this.vMenuItem7.Index = 0;
			this.vMenuItem7.OwnerDraw = true;
			this.vMenuItem7.Text = "25%";
			// 
			// vMenuItem6
			// 
			this.vMenuItem6.Image = null;
			this.vMenuItem6.ImageFromIconPack = null;
			this.vMenuItem6.Index = 1;
			this.vMenuItem6.OwnerDraw = true;
			this.vMenuItem6.Text = "50%";
			// 
			// vMenuItem5
			// 
			this.vMenuItem5.Image = null;
			this.vMenuItem5.ImageFromIconPack = null;
			this.vMenuItem5.Index = 2;
			this.vMenuItem5.OwnerDraw = true;
			this.vMenuItem5.Text = "75%";
			// 
			// vMenuItem4
			// 
			this.vMenuItem4.Image = null;
			this.vMenuItem4.ImageFromIconPack = null;
			this.vMenuItem4.Index = 3;
			this.vMenuItem4.OwnerDraw = true;
			this.vMenuItem4.Text = "-";
			// 
			// vMenuItem1
			// 
			this.vMenuItem1.Image = null;
			this.vMenuItem1.ImageFromIconPack = null;
			this.vMenuItem1.Index = 4;
			this.vMenuItem1.OwnerDraw = true;
			this.vMenuItem1.Text = "Changement d\'orientation";
			// 
			// vMenuItem2
			// 
			this.vMenuItem2.Image = null;
			this.vMenuItem2.ImageFromIconPack = null;
			this.vMenuItem2.Index = 5;
			this.vMenuItem2.OwnerDraw = true;
			this.vMenuItem2.Text = "-";
			// 
			// vMenuItem3
			// 
			this.vMenuItem3.ActiveChecked = true;
			this.vMenuItem3.Image = null;
			this.vMenuItem3.ImageFromIconPack = null;
			this.vMenuItem3.Index = 6;
			this.vMenuItem3.OwnerDraw = true;
			this.vMenuItem3.Text = "Sauvegarder l\'orientation";
			// 
			// VSplitContainer
			// 
			this.TabStop = false;
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VSplitContainer_MouseDown);
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// The restore runs before _ModeLecture is cleared, so the splitter changes it makes are
		/// not written back as new saves; the method reads Parent.BackColor, so it expects a
		/// parent.
		/// </summary>
		public virtual void UpdateIU( UserConfort UserConfort ) {
			if( Parametre.Params.DesignMode || UserConfort == null ) return;

			BackColor = this.Parent.BackColor;
			Panel1.BackColor = this.Parent.BackColor;
			Panel2.BackColor = this.Parent.BackColor;
			this.Font = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre;
			Panel1.Font = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre;
			Panel2.Font = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre;
			try {
				// Any exception from the restore is swallowed so the panels are still themed.
				SauvOrientationPos( UserConfort );
			} catch { }
			VUserControl.IUpDateIUControl( Panel1, UserConfort );
			VUserControl.IUpDateIUControl( Panel2, UserConfort );
			_ModeLecture = false;
		}

		protected void SauvOrientationPos( UserConfort UserConfort ) {
			_ReEntrance = true;
			try {
				// With no form yet, nothing is captured or restored, and later size changes retry.
				if( UserConfort != null && this.FindForm() != null ) {
					_UserConfort = UserConfort;
					if( _FirstLoad == false && UserConfort != null ) {
						_FirstLoad = false;
						_SavOrientation = ( bool )UserConfort.LoadParam( this.Name + ".SavOrientation", _SavOrientation );
						int Dist = ( int )UserConfort.LoadParam( this.Name + ".SplitterDistance", this.SplitterDistance );
						double Distp100 = Convert.ToDouble( UserConfort.LoadParam( this.Name + ".SplitterDistanceP100", 0 ) );
						// A ratio at or beyond 0 or 1 falls back to the middle: no stored value
						// (default 0) or 1.3 both give 0.5.
						if( Distp100 <= 0.0 ) Distp100 = 0.5;
						else
							if( Distp100 >= 1.0 ) Distp100 = 0.5;
						// The stored orientation is applied only when both SavOrientation and
						// Action are true; the splitter then goes to ratio × width or height, e.g.
						// 0.3 × 500 = 150.
						if( SavOrientation && Action ) {
							this.Orientation = ( Orientation )UserConfort.LoadParam( this.Name + ".Orientation", ( int )this.Orientation );
							if( this.IsSplitterFixed == false ) {
								if( Orientation == System.Windows.Forms.Orientation.Vertical ) {
									// A zero size would yield distance 0, so this step is skipped.
									if( this.Width != 0 ) {
										try {
											// Assigning only when the value differs avoids extra
											// size events; an out-of-range value throws, and the
											// catch falls back to Panel1MinSize.
											if( this.SplitterDistance != Convert.ToInt32( Distp100 * this.Width ) )
												this.SplitterDistance = Convert.ToInt32( Distp100 * this.Width );
										} catch {
											this.SplitterDistance = Panel1MinSize;
										}
									}
								} else {
									if( this.Height != 0 ) {
										try {
											if( this.SplitterDistance != Convert.ToInt32( Distp100 * this.Height ) )
												this.SplitterDistance = Convert.ToInt32( Distp100 * this.Height );
										} catch {
											this.SplitterDistance = Panel1MinSize;
										}
									}
								}
							}
						} else {
							// The stored orientation goes into a local that shadows the property;
							// it is not applied and only decides whether the ratio is.
							System.Windows.Forms.Orientation Orientation = ( Orientation )UserConfort.LoadParam( this.Name + ".Orientation", ( int )this.Orientation );
							if( this.IsSplitterFixed == false ) {
								// The ratio is used only when the current orientation matches the
								// saved one, since otherwise it would refer to the other
								// dimension.
								if( this.Orientation == Orientation ) {
									if( Orientation == System.Windows.Forms.Orientation.Vertical ) {
										if( this.Width != 0 ) {
											try {
												if( this.SplitterDistance != Convert.ToInt32( Distp100 * this.Width ) )
													this.SplitterDistance = Convert.ToInt32( Distp100 * this.Width );
											} catch {
												this.SplitterDistance = Panel1MinSize;
											}
										}
									} else {
										if( this.Height != 0 ) {
											try {
												if( this.SplitterDistance != Convert.ToInt32( Distp100 * this.Height ) )
													this.SplitterDistance = Convert.ToInt32( Distp100 * this.Height );
											} catch {
												this.SplitterDistance = Panel1MinSize;
											}
										}
									}
								}
							}
						}
					}
				}
			} finally {
				// Cleared in finally so a failed restore does not block later retries.
				_ReEntrance = false;
			}
		}

		/// <summary>
		/// The panels are child controls, so this fires for right-clicks outside them, such as on
		/// the splitter bar.
		/// </summary>
		private void VSplitContainer_MouseDown( object sender, MouseEventArgs e ) {
			if( e.Button == MouseButtons.Right ) {
				vContextMenu1.Show( this, e.Location );
			}
		}

		/// <summary>
		/// The 25/50/75% items stay enabled; the orientation, separator and save items follow
		/// Action, and the check mark mirrors _SavOrientation.
		/// </summary>
		private void vContextMenu1_Popup( object sender, EventArgs e ) {
			if( _Action ) {
				vMenuItem1.Enabled = true;
				vMenuItem2.Enabled = true;
				vMenuItem3.Enabled = true;
			} else {
				vMenuItem1.Enabled = false;
				vMenuItem2.Enabled = false;
				vMenuItem3.Enabled = false;
			}

			vMenuItem3.Checked = _SavOrientation;
		}
	}
}
