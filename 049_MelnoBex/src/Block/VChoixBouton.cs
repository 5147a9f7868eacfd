/*
 * A Windows Forms button that draws itself: it fills its area with a background colour chosen by
 * ColorPaint, then draws the title inset by Distance, in a font scaled by 1.4 when active or 1.1
 * when inactive. An optional vertical line can be drawn at the right edge. Hovering sets a
 * highlight flag only when Cliquable is true, and hover, parent, enabled and theme changes all
 * recompute the colour and repaint. The title and the extra information are combined into one
 * tooltip. Height is fixed at 38 by SizePanel, while SizeWith measures the title to choose a width
 * of at most 300.
 */
namespace MelnoBex.Block
{
	public class VChoixBouton : VButton
	{
		/// <summary>
		/// Inset in pixels on each side of the text rectangle; SizeWith also starts its width at
		/// twice this value (8).
		/// </summary>
		protected const int Distance = 4;

		protected VTooltip vTooltip1;

		[System.ComponentModel.Description("Glyphe")]
		[System.ComponentModel.DefaultValue(false)]
		[System.ComponentModel.Category("VChoixBouton")]
		public bool Glyphe
		{
			get
			{
				return _Glyphe;
			}
			set
			{
				_Glyphe = value;
				Invalidate();
			}
		}

		[System.ComponentModel.Description("Cliquable")]
		[System.ComponentModel.DefaultValue(false)]
		[System.ComponentModel.Category("VChoixBouton")]
		public bool Cliquable
		{
			get
			{
				return _Cliquable;
			}
			set
			{
				_Cliquable = value;
				Invalidate();
			}
		}

		[System.ComponentModel.Description("Bouton actif")]
		[System.ComponentModel.DefaultValue(true)]
		[System.ComponentModel.Category("VChoixBouton")]
		public bool Actif
		{
			get
			{
				return _Actif;
			}
			set
			{
				_Actif = value;
				// Both the background colour and the font scale depend on Actif, so the setter
				// resizes and recolours instead of only invalidating.
				SizePanel();
				ColorPaint(null);
			}
		}

		[System.ComponentModel.Description("Titre du bouton")]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Category("VChoixBouton")]
		public string TitreInfo
		{
			get
			{
				return _TitreInfo;
			}
			set
			{
				_TitreInfo = value;
				// Keeps the base class text in step, since the hiding Text property below only
				// reads _TitreInfo.
				base.Text = value;
				Tooltip();
				SizePanel();
			}
		}

		new public string Text
		{
			get
			{
				return _TitreInfo;
			}
			// Assignments through this property are discarded; the title changes only through
			// TitreInfo.
			set
			{
			}
		}

		[System.ComponentModel.Description("information sous le bouton")]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Category("VChoixBouton")]
		public string InfoFormation
		{
			get
			{
				return _InfoFormation;
			}
			set
			{
				_InfoFormation = value;
				Tooltip();
				SizePanel();
			}
		}

		protected bool _Glyphe = false;
		protected bool _Cliquable = false;
		protected bool _Actif = true;
		/// <summary>
		/// Background fill computed by ColorPaint; it keeps SystemColors.Control until a theme is
		/// available.
		/// </summary>
		protected System.Drawing.Color _Colorbloque = System.Drawing.SystemColors.Control;
		/// <summary>
		/// True only while the mouse is over a Cliquable button.
		/// </summary>
		protected bool _Select = false;
		protected string _TitreInfo = "";
		private string _InfoFormation = "";

		public VChoixBouton() : base()
		{
			SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
			SetStyle(System.Windows.Forms.ControlStyles.Selectable, false);
			InitializeComponent();
			// Changes only the family; the point size is kept.
			Font = new System.Drawing.Font("Arial Black", Font.SizeInPoints);
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			//fond
			System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, DisplayRectangle.Width, DisplayRectangle.Height);
			e.Graphics.FillRectangle(new System.Drawing.SolidBrush(_Colorbloque), rect);

			//texte
			System.Drawing.Font ftext = null;
			System.Drawing.StringFormat strFormat = new System.Drawing.StringFormat();
			strFormat.LineAlignment = System.Drawing.StringAlignment.Center;

			// For example, a 10 pt base font draws at 14 pt when active and 11 pt when inactive.
			if (!_Actif)
			{
				ftext = new System.Drawing.Font(Font.FontFamily, (float)(Font.SizeInPoints * 1.1));
			}
			else
			{
				ftext = new System.Drawing.Font(Font.FontFamily, (float)(Font.SizeInPoints * 1.4));
			}
			strFormat.Alignment = System.Drawing.StringAlignment.Near;
			strFormat.FormatFlags = System.Drawing.StringFormatFlags.FitBlackBox | System.Drawing.StringFormatFlags.MeasureTrailingSpaces | System.Drawing.StringFormatFlags.NoClip;
			strFormat.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
			strFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;

			// Shrinks the text area by Distance on every side: 100x38 becomes 92x30 at (4,4).
			rect.X += Distance;
			rect.Y += Distance;
			rect.Width -= Distance * 2;
			rect.Height -= Distance * 2;

			System.Drawing.SolidBrush bc = null;
			// White text is used only on the dark active background; hovered, inactive or
			// design-time buttons use the dark theme colour instead.
			if (_Actif && !_Select && !Parametre.Params.DesignMode)
            {
				bc = new System.Drawing.SolidBrush(System.Drawing.Color.White);
			}
			else
            {
				bc = new System.Drawing.SolidBrush(MetroColor.FondFoncer());
			}

			e.Graphics.DrawString(_TitreInfo, ftext, bc, rect, strFormat);

			if (Glyphe)
			{
				// Drawn at x = Width - 2 over the full height.
				e.Graphics.DrawLine(new System.Drawing.Pen(System.Drawing.Color.AliceBlue), new System.Drawing.Point(Width - 2, 0), new System.Drawing.Point(Width - 2, Height));
			}
		}

		private void VChoixBouton_EnabledChanged(object sender, System.EventArgs e)
		{
			ColorPaint(null);
		}

		public override void UpdateIU(TemplateObjet.UserConfort UserConfort)
        {
			ColorPaint(UserConfort);
		}

		protected virtual void ColorPaint(TemplateObjet.UserConfort UserConfort)
		{
			// Leaves the previous colour unchanged at design time or when no user theme is loaded.
			if (Parametre.Params.DesignMode || null == Parametre.CurrentUser.Params || null == Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond1) 
				return;

			// Hovered uses the theme background, switched to the light colour when it equals the
			// parent's so the highlight stays visible; active uses the dark colour; inactive takes
			// the parent's colour and blends in.
			if (_Select)
			{
				if (Parent != null)
				{
					_Colorbloque = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond1;
					if (Parent.BackColor.Equals(_Colorbloque))
						_Colorbloque = MetroColor.FondClair();
				}
			}
			else if (Actif)
				_Colorbloque = MetroColor.FondFoncer();
			else
			{
				if (Parent != null) 
					_Colorbloque = Parent.BackColor;
			}

			if (Parent != null)
				BackColor = Parent.BackColor;

			// Hands the control and UserConfort (null when called from event handlers) to the
			// shared update before repainting.
			VUserControl.IUpDateIUControl(this, UserConfort);
			Invalidate();
		}

		private void VChoixBouton_MouseEnter(object sender, System.EventArgs e)
		{
			// The hover highlight applies only when the button is Cliquable.
			_Select = _Cliquable;
			ColorPaint(null);
		}

		private void VChoixBouton_MouseLeave(object sender, System.EventArgs e)
		{
			_Select = false;
			ColorPaint(null);
		}

		private void VChoixBouton_SizeChanged(object sender, System.EventArgs e)
		{
			// Any resize resets the height to 38.
			SizePanel();
		}

		internal protected virtual void SizePanel()
		{
			Height = 38;

			Invalidate();
		}

		public virtual void SizeWith()
		{
			//mise a jour automatique de la largeur
			int PrefWidth = Distance * 2;
            System.Drawing.Graphics gr = CreateGraphics();
			try
			{
				System.Drawing.Font ftext = null;
				if (_Actif)
					ftext = new System.Drawing.Font(Font.FontFamily, (float)(Font.SizeInPoints * 1.4));
				else
					ftext = new System.Drawing.Font(Font.FontFamily, (float)(Font.SizeInPoints * 1.1));

				System.Drawing.StringFormat strFormat = new System.Drawing.StringFormat();
				strFormat.LineAlignment = System.Drawing.StringAlignment.Near;
				strFormat.Alignment = System.Drawing.StringAlignment.Near;
				strFormat.FormatFlags = System.Drawing.StringFormatFlags.NoWrap;
				strFormat.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
				strFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;

				// Measures on one line within a 250x34 box.
				System.Drawing.SizeF size = gr.MeasureString(_TitreInfo, ftext, new System.Drawing.SizeF(250f, 34f), strFormat);
				PrefWidth += (int)size.Width + 1;

				// Wide titles are shrunk: an active width of 309 gives 309 / 1.3 = 237.7, which
				// becomes 238; an inactive width of 220 gives 220 / 1.5 = 146.7, which becomes
				// 147.
				if (_Actif)
				{
					if (PrefWidth > 250)
						PrefWidth = (int)(PrefWidth / 1.3) + 1;
				}
				else
				{
					if (PrefWidth > 200)
						PrefWidth = (int)(PrefWidth / 1.5) + 1;
				}
			}
			finally
			{
				gr.Dispose();
			}

			if (PrefWidth > 300) PrefWidth = 300;

			// Assigning Width raises SizeChanged and so SizePanel, so it is done only when the
			// value differs.
			if (Width != PrefWidth)
				Width = PrefWidth;

			Invalidate();
		}

		private void Tooltip()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// Removes the & hotkey markers, which DrawString shows as underlines, so the tooltip
			// shows plain text.
			sb.Append(_TitreInfo.Replace("&", ""));

			// The extra information goes on a second line only when it is not empty.
			if (_InfoFormation != "")
			{
				sb.Append("\n");
				sb.Append(_InfoFormation);
			}

			vTooltip1.SetToolTip(this, sb.ToString());
		}

		private void VChoixBouton_ParentChanged(object sender, System.EventArgs e)
		{
			// The colours depend on Parent.BackColor, so they are recomputed when the button moves
			// to another parent.
			ColorPaint(null);
		}
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
        /// <summary>
        /// Size is set before the SizeChanged handler is attached, so the initial height of 55 is
        /// not reset to 38 here.
        /// </summary>
        private void InitializeComponent()
        {
			this.vTooltip1 = new VTooltip();
			this.SuspendLayout();
			// 
			// vTooltip1
			// 
			this.vTooltip1.AutoPopDelay = 5000;
			this.vTooltip1.ToolTipTitle = "";
			// 
			// VChoixBouton
			// 
			this.Size = new System.Drawing.Size(388, 55);
			this.vTooltip1.SetToolTip(this, "");
			this.MouseLeave += new System.EventHandler(this.VChoixBouton_MouseLeave);
			this.ParentChanged += new System.EventHandler(this.VChoixBouton_ParentChanged);
			this.EnabledChanged += new System.EventHandler(this.VChoixBouton_EnabledChanged);
			this.SizeChanged += new System.EventHandler(this.VChoixBouton_SizeChanged);
			this.MouseEnter += new System.EventHandler(this.VChoixBouton_MouseEnter);
			this.ResumeLayout(false);

		}
	}
}
