/*
 * Draws a push button entirely by hand: OnPaint reduces the enabled, pressed, hovered, default and
 * focused state to one state code, paints a frame for that code according to FlatStyle or the
 * active visual theme, then places an optional image and the text in the remaining space. The
 * mouse handlers wired in InitializeComponent keep the hover and press flags current and call
 * Invalidate, so each change reaches OnPaint. An image named by ImageFromIconPack is loaded from
 * LoadPack during painting and, outside design mode, kept in Image, so the setters that clear
 * Image force a reload. When the button becomes visible on a form implementing IUserConfort,
 * UpdateIU applies the configured font family and the parent's BackColor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Windows.Forms.VisualStyles;
using utilitaires;
using LoadResources;
using TemplateObjet;
using Parametre;
using ContentAlignment = System.Drawing.ContentAlignment;

namespace MelnoBex
{
    public class VButton : Button, IUpdateIU, IListBouton
    {
        /// <summary>
        /// Shared by every VButton and created lazily by the first OnPaint that runs while
        /// ThemeRoutines.IsThemeActive() returns 1; the themed branch of OnPaint reads them only
        /// under that same condition, after the same paint has created them.
        /// </summary>
        private static System.Windows.Forms.VisualStyles.VisualStyleRenderer _RendererNormal;
        private static System.Windows.Forms.VisualStyles.VisualStyleRenderer _RendererDisabled;
        private static System.Windows.Forms.VisualStyles.VisualStyleRenderer _RendererDefault;
        private static System.Windows.Forms.VisualStyles.VisualStyleRenderer _RendererHot;
        private static System.Windows.Forms.VisualStyles.VisualStyleRenderer _RendererPressed;
        /// <summary>
        /// Hover and press flags, set by the mouse handlers and read by OnPaint to pick the state
        /// code; MouseLeave clears only BMouseEnter, so a press lasts until MouseUp.
        /// </summary>
        protected bool BMouseEnter = false;
        protected bool BMousePress = false;
        /// <summary>
        /// Icon pack name; OnPaint loads it only while Image is null.
        /// </summary>
        protected string _IconPackImg;
        protected bool bMultiLineLabel = false;
        /// <summary>
        /// Pixel size passed to LoadPack.Images together with the icon pack name.
        /// </summary>
        protected int _IconSize = 32;
        /// <summary>
        /// Hides Button.FlatStyle behind a read-only property returning the base value and keeps it
        /// out of the property grid, so it cannot be set through a VButton reference; OnPaint
        /// chooses its drawing branch from it.
        /// </summary>
        [Browsable(false)]
        public new FlatStyle FlatStyle => base.FlatStyle;
        [Description("Label sur plusieur lignes")]
        [Category("Apparence")]
        [Browsable(true)]
        public bool MultiLineLabel
        {
            get => bMultiLineLabel;
            // Invalidates because OnPaint adds NoWrap to the string format only when this is
            // false.
            set
            {
                bMultiLineLabel = value;
                Invalidate();
            }
        }
        [Editor(typeof(Designers.LoadPackImageDesigner), typeof(System.Drawing.Design.UITypeEditor))]
        [Description("Image puisée dans l'IconPack")]
        [Category("Apparence")]
        [Browsable(true)]
        [DefaultValue("")]
        public string ImageFromIconPack
        {
            get => _IconPackImg;
            // Null stays null; any other value is trimmed. Clearing Image is what makes the next
            // OnPaint load the new icon, since loading is skipped while Image holds a value; this
            // also discards any Image set directly.
            set
            {
                _IconPackImg = value;
                if (_IconPackImg != null) _IconPackImg = _IconPackImg.Trim();
                Image = null;
                Invalidate();
            }
        }
        [Description("L'icone ne subit aucune modification")]
        [Category("Apparence")]
        [Browsable(true)]
        [DefaultValue(false)]
        public bool FullImage
        {
            get => _FullImage;
            // When true, OnPaint stretches the whole image over the control minus a 2 px margin
            // instead of cropping it into the icon box, and without the disabled-state image
            // attributes.
            set
            {
                _FullImage = value;
                Invalidate();
            }
        }

        [Description("Taille de retaillage de l'image puisée dans l'IconPack")]
        [Category("Apparence")]
        [Browsable(true)]
        public int IconSize
        {
            get => _IconSize;
            // Clears Image so the icon pack image is reloaded at the new size on the next paint;
            // otherwise the image cached at the old size would stay.
            set
            {
                _IconSize = value;
                Image = null;
                Invalidate();
            }
        }

        private bool _FullImage = false;
        /// <summary>
        /// Last Visible value recorded by TagVisible.
        /// </summary>
        private bool _TagVisible = false;

        public VButton()
        {
            InitializeComponent();
            // Owner drawing with double buffering: OnPaint and OnPaintBackground below produce
            // every pixel.
            this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint |
            System.Windows.Forms.ControlStyles.AllPaintingInWmPaint |
            System.Windows.Forms.ControlStyles.DoubleBuffer |
            System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
            // With ResizeRedraw off, a resize does not by itself invalidate the whole control.
            this.SetStyle(System.Windows.Forms.ControlStyles.ResizeRedraw, false);
        }

        /// <summary>
        /// Wires the event handlers; the constructor calls it before setting the paint styles.
        /// </summary>
        private void InitializeComponent()
        {
            VisibleChanged += new EventHandler(VButton_VisibleChanged);
            MouseLeave += new EventHandler(VButton_MouseLeave);
            MouseDown += new MouseEventHandler(VButton_MouseDown);
            MouseUp += new MouseEventHandler(VButton_MouseUp);
            MouseEnter += new EventHandler(VButton_MouseEnter);
        }
        /// <summary>
        /// Reading it has a side effect: it stores the current Visible value and returns true only
        /// when Visible has changed since the last read and is now true. For a button hidden then
        /// shown, the reads give false on hide and true on show; a second read with no change gives
        /// false.
        /// </summary>
        protected bool TagVisible
        {
            get
            {
                if (_TagVisible != Visible)
                {
                    _TagVisible = Visible;
                    return Visible;
                }
                return false;
            }
        }

        private void VButton_VisibleChanged(object sender, EventArgs e)
        {
            if (TagVisible)
            {
                // Applies the user's settings only on the transition to visible and only when the
                // containing form implements IUserConfort.
                if (FindForm() is IUserConfort _Form) UpdateIU(_Form.UserConfort);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // Fills the display area with BackColor without calling the base method, so the frame
            // painted in OnPaint lands on a known background.
            pevent.Graphics.FillRectangle(new SolidBrush(BackColor), DisplayRectangle);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            if (ThemeRoutines.IsThemeActive() == 1)
            {
                if (_RendererNormal == null) _RendererNormal = new VisualStyleRenderer(System.Windows.Forms.VisualStyles.VisualStyleElement.Button.PushButton.Normal);
                if (_RendererDisabled == null) _RendererDisabled = new VisualStyleRenderer(System.Windows.Forms.VisualStyles.VisualStyleElement.Button.PushButton.Disabled);
                if (_RendererDefault == null) _RendererDefault = new VisualStyleRenderer(System.Windows.Forms.VisualStyles.VisualStyleElement.Button.PushButton.Default);
                if (_RendererHot == null) _RendererHot = new VisualStyleRenderer(System.Windows.Forms.VisualStyles.VisualStyleElement.Button.PushButton.Hot);
                if (_RendererPressed == null) _RendererPressed = new VisualStyleRenderer(System.Windows.Forms.VisualStyles.VisualStyleElement.Button.PushButton.Pressed);
            }

            // State code: 1 normal, 2 hot (hovered or focused), 3 pressed, 4 disabled, 5 default
            // button without focus. The checks run in that order of precedence, so a disabled
            // button is 4 even under the mouse and a hovered default button is 2.
            int i = 1;
            if (!Enabled)
            {
                i = 4;
            }
            else if (BMousePress)
            {
                i = 3;
            }
            else if (BMouseEnter)
            {
                i = 2;
            }
            else if ((IsDefault && !Focused))
            {
                i = 5;
            }
            else if ((Focused))
            {
                i = 2;
            }

            // Flat style draws its own black outline; rectangles shrink by 1 for the 1 px pen and
            // are inset by 1 for the 2 px pen so the line stays inside the control.
            if (FlatStyle == FlatStyle.Flat)
            {
                switch (i)
                {
                    case 1:
                        pe.Graphics.DrawRectangle(new Pen(Color.Black), new System.Drawing.Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width - 1, DisplayRectangle.Height - 1));
                        break;
                    case 4:
                        pe.Graphics.DrawRectangle(new Pen(Color.Black), new System.Drawing.Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width - 1, DisplayRectangle.Height - 1));
                        break;
                    case 5:
                        pe.Graphics.DrawRectangle(new Pen(Color.Black, 2), new System.Drawing.Rectangle(DisplayRectangle.X + 1, DisplayRectangle.Y + 1, DisplayRectangle.Width - 2, DisplayRectangle.Height - 2));
                        break;
                    case 3:
                        // The pressed fill passes BackColor through Drawsplus.HLS_Transform with
                        // 10, the hot fill below with -10, so the two states get different shades
                        // of the background.
                        pe.Graphics.FillRectangle(new SolidBrush(Drawsplus.HLS_Transform(BackColor, 10, 0)), DisplayRectangle);
                        pe.Graphics.DrawRectangle(new Pen(Color.Black, 2), new System.Drawing.Rectangle(DisplayRectangle.X + 1, DisplayRectangle.Y + 1, DisplayRectangle.Width - 2, DisplayRectangle.Height - 2));
                        break;
                    case 2:
                        // State 2 covers both hover and focus; only the focused case gets the
                        // thick border and the dotted focus rectangle 4 px inside.
                        if (Focused)
                        {
                            pe.Graphics.FillRectangle(new SolidBrush(Drawsplus.HLS_Transform(BackColor, -10, 0)), DisplayRectangle);
                            pe.Graphics.DrawRectangle(new Pen(Color.Black, 2), new System.Drawing.Rectangle(DisplayRectangle.X + 1, DisplayRectangle.Y + 1, DisplayRectangle.Width - 2, DisplayRectangle.Height - 2));
                            ControlPaint.DrawFocusRectangle(pe.Graphics, new System.Drawing.Rectangle(DisplayRectangle.X + 4, DisplayRectangle.Y + 4, DisplayRectangle.Width - 8, DisplayRectangle.Height - 8), ForeColor, BackColor);
                        }
                        else
                        {
                            pe.Graphics.FillRectangle(new SolidBrush(Drawsplus.HLS_Transform(BackColor, -10, 0)), DisplayRectangle);
                            pe.Graphics.DrawRectangle(new Pen(Color.Black), new System.Drawing.Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width - 1, DisplayRectangle.Height - 1));
                        }
                        break;
                }
            }
            else if (FlatStyle == FlatStyle.Popup)
            {
                // Popup style draws nothing for normal, disabled and default, leaving only the
                // background fill; pressed gets a flat pushed button and hot a raised inner 3D
                // border.
                switch (i)
                {
                    case 1:
                    case 4:
                    case 5:
                        break;
                    case 3:
                        ControlPaint.DrawButton(pe.Graphics, DisplayRectangle, ButtonState.Flat | ButtonState.Pushed);
                        break;
                    case 2:
                        ControlPaint.DrawBorder3D(pe.Graphics, DisplayRectangle, Border3DStyle.RaisedInner);
                        break;
                }
            }
            else if (ThemeRoutines.IsThemeActive() == 1)
            {
                // The parent background is painted first so any area the themed button image
                // leaves uncovered shows the parent.
                _RendererNormal.DrawParentBackground(pe.Graphics, DisplayRectangle, this);
                switch (i)
                {
                    case 1:
                        _RendererNormal.DrawBackground(pe.Graphics, DisplayRectangle);
                        break;
                    case 4:
                        _RendererDisabled.DrawBackground(pe.Graphics, DisplayRectangle);
                        break;
                    case 5:
                        _RendererDefault.DrawBackground(pe.Graphics, DisplayRectangle);
                        break;
                    case 3:
                        _RendererPressed.DrawBackground(pe.Graphics, DisplayRectangle);
                        break;
                    case 2:
                        _RendererHot.DrawBackground(pe.Graphics, DisplayRectangle);
                        break;
                }
            }
            else
            {
                // Classic look through ControlPaint when no theme is active; the default state
                // draws the button 1 px inside a black outline.
                switch (i)
                {
                    case 1:
                        ControlPaint.DrawButton(pe.Graphics, DisplayRectangle, ButtonState.Normal);
                        break;
                    case 4:
                        ControlPaint.DrawButton(pe.Graphics, DisplayRectangle, ButtonState.Inactive);
                        break;
                    case 5:
                        ControlPaint.DrawButton(pe.Graphics, new System.Drawing.Rectangle(DisplayRectangle.X + 1, DisplayRectangle.Y + 1, DisplayRectangle.Width - 2, DisplayRectangle.Height - 2), ButtonState.Normal);
                        pe.Graphics.DrawRectangle(new Pen(Color.Black), new System.Drawing.Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width - 1, DisplayRectangle.Height - 1));
                        break;
                    case 3:
                        ControlPaint.DrawButton(pe.Graphics, DisplayRectangle, ButtonState.Pushed);
                        break;
                    case 2:
                        if (Focused)
                        {
                            ControlPaint.DrawButton(pe.Graphics, new System.Drawing.Rectangle(DisplayRectangle.X + 1, DisplayRectangle.Y + 1, DisplayRectangle.Width - 2, DisplayRectangle.Height - 2), ButtonState.Normal);
                            pe.Graphics.DrawRectangle(new Pen(Color.Black), new System.Drawing.Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width - 1, DisplayRectangle.Height - 1));
                        }
                        else
                        {
                            ControlPaint.DrawButton(pe.Graphics, DisplayRectangle, ButtonState.Normal);
                        }
                        // Drawn for every state 2, so a hovered button gets the dotted focus
                        // rectangle even without focus.
                        ControlPaint.DrawFocusRectangle(pe.Graphics, new System.Drawing.Rectangle(DisplayRectangle.X + 4, DisplayRectangle.Y + 4, DisplayRectangle.Width - 8, DisplayRectangle.Height - 8), ForeColor, BackColor);
                        break;
                }
            }

            // Long text ends with an ellipsis, wraps only when MultiLineLabel is set, and an
            // ampersand in Text shows as an underline under the next character.
            StringFormat drawFormat = new StringFormat();
            drawFormat.Trimming = StringTrimming.EllipsisCharacter;
            drawFormat.FormatFlags = StringFormatFlags.FitBlackBox;
            if (!bMultiLineLabel)
            {
                drawFormat.FormatFlags |= StringFormatFlags.NoWrap;
            }
            drawFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;

            System.Drawing.SolidBrush drawBrush = new System.Drawing.SolidBrush(ForeColor);

            // The row of TextAlign sets LineAlignment (top Near, middle Center, bottom Far) and
            // its column sets Alignment; a value outside these nine leaves the StringFormat
            // defaults.
            switch (TextAlign)
            {
                case ContentAlignment.BottomCenter:
                    drawFormat.LineAlignment = StringAlignment.Far;
                    drawFormat.Alignment = StringAlignment.Center;
                    break;
                case ContentAlignment.BottomLeft:
                    drawFormat.LineAlignment = StringAlignment.Far;
                    drawFormat.Alignment = StringAlignment.Near;
                    break;
                case ContentAlignment.BottomRight:
                    drawFormat.LineAlignment = StringAlignment.Far;
                    drawFormat.Alignment = StringAlignment.Far;
                    break;
                case ContentAlignment.MiddleCenter:
                    drawFormat.LineAlignment = StringAlignment.Center;
                    drawFormat.Alignment = StringAlignment.Center;
                    break;
                case ContentAlignment.MiddleLeft:
                    drawFormat.LineAlignment = StringAlignment.Center;
                    drawFormat.Alignment = StringAlignment.Near;
                    break;
                case ContentAlignment.MiddleRight:
                    drawFormat.LineAlignment = StringAlignment.Center;
                    drawFormat.Alignment = StringAlignment.Far;
                    break;
                case ContentAlignment.TopCenter:
                    drawFormat.LineAlignment = StringAlignment.Near;
                    drawFormat.Alignment = StringAlignment.Center;
                    break;
                case ContentAlignment.TopLeft:
                    drawFormat.LineAlignment = StringAlignment.Near;
                    drawFormat.Alignment = StringAlignment.Near;
                    break;
                case ContentAlignment.TopRight:
                    drawFormat.LineAlignment = StringAlignment.Near;
                    drawFormat.Alignment = StringAlignment.Far;
                    break;
            }

            // Space reserved for the image on each side, subtracted from the text rectangle at the
            // end; an image with no reserved space, as with MiddleCenter, is drawn under the text.
            int left = 0;
            int right = 0;
            int top = 0;
            int bottom = 0;
            Image _Image = null;

            // Outside design mode the loaded image is stored in Image, so later paints skip the
            // load; in design mode it is loaded again on each paint. If loading throws, the
            // Warning icon at the same size is used instead.
            if (_IconPackImg != null && _IconPackImg != "" && Image == null)
            {
                try
                {
                    _Image = LoadPack.Images(_IconPackImg, _IconSize);
                    if (!Params.DesignMode) Image = _Image;
                }
                catch
                {
                    _Image = LoadPack.Images("Warning", _IconSize);
                    if (!Params.DesignMode) Image = _Image;
                }
            }

            // An ImageList entry takes precedence over Image when ImageIndex is in range; with an
            // out-of-range index, whatever the icon pack load produced in this paint is kept.
            if (ImageList != null && ImageIndex >= 0)
            {
                if (ImageIndex < ImageList.Images.Count)
                {
                    _Image = ImageList.Images[ImageIndex];
                }
            }
            else if (Image != null)
            {
                _Image = Image;
            }

            // Padding between the display edge and the image: 3 px on one side, 6 px over both.
            int _inter = 3;
            int _inter2 = _inter * 2;

            if (_Image != null)
            {
                Rectangle _DestImage = new Rectangle();
                var imageAttr = new ImageAttributes();
                switch (ImageAlign)
                {
                    case ContentAlignment.BottomCenter:
                        bottom = System.Math.Min(DisplayRectangle.Height - _inter2, _Image.Height);
                        // Centred square icon box on the bottom edge: for a 100 x 30 area and a
                        // 32 px icon the box is 24 px and its left is (100 - 24) / 2 = 38.
                        _DestImage = new Rectangle(DisplayRectangle.Left + (DisplayRectangle.Width - bottom) / 2, DisplayRectangle.Top + DisplayRectangle.Height - _inter - bottom, bottom, bottom);
                        break;
                    case ContentAlignment.MiddleCenter:
                        // Square of side height - 6 centred horizontally: for 100 x 30 the side is
                        // 24 and x is 3 + (100 - 30) / 2 = 38, which equals (100 - 24) / 2.
                        _DestImage = new Rectangle(DisplayRectangle.Left + _inter + (DisplayRectangle.Width - DisplayRectangle.Height) / 2, DisplayRectangle.Top + _inter, DisplayRectangle.Height - _inter2, DisplayRectangle.Height - _inter2);
                        break;
                    case ContentAlignment.TopCenter:
                        // TopCenter reserves min(height - 3, image width) at the top of the text
                        // area but draws the image in the same centred square as MiddleCenter.
                        top = System.Math.Min(DisplayRectangle.Height - _inter, _Image.Width);
                        _DestImage = new Rectangle(DisplayRectangle.Left + _inter + (DisplayRectangle.Width - DisplayRectangle.Height) / 2, DisplayRectangle.Top + _inter, DisplayRectangle.Height - _inter2, DisplayRectangle.Height - _inter2);
                        break;
                    case ContentAlignment.BottomLeft:
                        // Left alignments reserve the icon box plus 6 px of gap when the area is
                        // taller than 25 px: height 30 and a 32 px image give min(24, 32) + 6 =
                        // 30. BottomLeft places the box at 4, 4 rather than 3, 3.
                        left = System.Math.Min(DisplayRectangle.Height - _inter2, _Image.Width) + (DisplayRectangle.Height > 25 ? 6 : 0);
                        _DestImage = new Rectangle(DisplayRectangle.Left + 4, DisplayRectangle.Top + 4, DisplayRectangle.Height - _inter2, DisplayRectangle.Height - _inter2);
                        break;
                    case ContentAlignment.MiddleLeft:
                        left = System.Math.Min(DisplayRectangle.Height - _inter2, _Image.Width) + (DisplayRectangle.Height > 25 ? 6 : 0);
                        _DestImage = new Rectangle(DisplayRectangle.Left + _inter, DisplayRectangle.Top + _inter, DisplayRectangle.Height - _inter2, DisplayRectangle.Height - _inter2);
                        break;
                    case ContentAlignment.TopLeft:
                        left = System.Math.Min(DisplayRectangle.Height - _inter2, _Image.Width) + (DisplayRectangle.Height > 25 ? 6 : 0);
                        _DestImage = new Rectangle(DisplayRectangle.Left + _inter, DisplayRectangle.Top + _inter, DisplayRectangle.Height - _inter2, DisplayRectangle.Height - _inter2);
                        break;
                    case ContentAlignment.BottomRight:
                        // Right alignments reserve min(height - 6, image width) and place the box
                        // that far plus 3 px from the right edge: width 100, height 30 and a 32 px
                        // image give right = 24 and x = 73, so the 24 px box ends at 97.
                        right = System.Math.Min(DisplayRectangle.Height - _inter2, _Image.Width);
                        _DestImage = new Rectangle(DisplayRectangle.Left + DisplayRectangle.Width - _inter - right, DisplayRectangle.Top + _inter, DisplayRectangle.Height - _inter2, DisplayRectangle.Height - _inter2);
                        break;
                    case ContentAlignment.MiddleRight:
                        right = System.Math.Min(DisplayRectangle.Height - _inter2, _Image.Width);
                        _DestImage = new Rectangle(DisplayRectangle.Left + DisplayRectangle.Width - _inter - right, DisplayRectangle.Top + _inter, DisplayRectangle.Height - _inter2, DisplayRectangle.Height - _inter2);
                        break;
                    case ContentAlignment.TopRight:
                        right = System.Math.Min(DisplayRectangle.Height - _inter2, _Image.Width);
                        _DestImage = new Rectangle(DisplayRectangle.Left + DisplayRectangle.Width - _inter - right, DisplayRectangle.Top + _inter, DisplayRectangle.Height - _inter2, DisplayRectangle.Height - _inter2);
                        break;
                }
                // Source rectangle of the box's size centred in the image, so the icon is drawn
                // 1:1 and cropped to its middle rather than scaled: a 32 px image in a 24 px box
                // uses pixels 4 to 27. An image smaller than the box gives a negative offset.
                Rectangle SrcImage = new Rectangle((_Image.Width - _DestImage.Width) / 2, (_Image.Height - _DestImage.Height) / 2, _DestImage.Width, _DestImage.Height);
                if (!Enabled)
                {
                    // Fills imageAttr for the disabled look; only the cropped draw below passes
                    // imageAttr, so a FullImage is drawn unchanged when disabled.
                    Drawsplus.CalculDisable(ref imageAttr, SystemColors.GrayText);
                }
                if (_FullImage) pe.Graphics.DrawImage(_Image, new Rectangle(2, 2, Width - 4, Height - 4));
                else pe.Graphics.DrawImage(_Image, _DestImage, SrcImage.X, SrcImage.Y, SrcImage.Width, SrcImage.Height, GraphicsUnit.Pixel, imageAttr);
            }

            // Text area: 2 px side and 4 px top and bottom margins minus the reserved image space.
            // For 100 x 30 with a 32 px MiddleLeft image, left is 30, giving x 32, width 66 and
            // height 22.
            Rectangle RectString = new Rectangle(DisplayRectangle.Left + 2 + left, DisplayRectangle.Top + 4 + top, DisplayRectangle.Width - 4 - left - right, DisplayRectangle.Height - 8 - top - bottom);
            if (Enabled)
            {
                pe.Graphics.DrawString(Text, Font, drawBrush, RectString, drawFormat);
            }
            else
            {
                // Disabled text is drawn in GrayText through ControlPaint with the same layout
                // format.
                ControlPaint.DrawStringDisabled(pe.Graphics, Text, Font, SystemColors.GrayText, RectString, drawFormat);
            }
        }

        private void VButton_MouseEnter(object sender, EventArgs e)
        {
            BMouseEnter = true;
            Invalidate();
        }

        private void VButton_MouseLeave(object sender, EventArgs e)
        {
            BMouseEnter = false;
            Invalidate();
        }

        /// <summary>
        /// Each mouse handler only updates its flag and invalidates; OnPaint turns the flags into
        /// the state code.
        /// </summary>
        private void VButton_MouseUp(object sender, MouseEventArgs e)
        {
            BMousePress = false;
            Invalidate();
        }

        private void VButton_MouseDown(object sender, MouseEventArgs e)
        {
            BMousePress = true;
            Invalidate();
        }

        /// <summary>
        /// Raises Click through OnClick directly. Because it hides rather than overrides
        /// Button.PerformClick, a call made through a Button or IButtonControl reference runs the
        /// base method instead.
        /// </summary>
        public new void PerformClick()
        {
            OnClick(EventArgs.Empty);
        }

        public virtual void UpdateIU(UserConfort UserConfort)
        {
            // Does nothing in design mode or when the user's settings or the window font are
            // absent.
            if (Params.DesignMode || CurrentUser.Params == null || CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre == null) return;
            // A button whose Text is exactly ? gets the window font family at a fixed 9.75 pt
            // bold; others keep their size and style and take only the family.
            if (Text == "?")
            {
                Font = new Font(CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre.FontFamily, 9.75f, FontStyle.Bold);
            }
            else
            {
                try
                {
                    // An exception while creating the font is swallowed, leaving the current Font
                    // in place.
                    Font = new Font(CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre.FontFamily, Font.Size, Font.Style);
                }
                catch
                {
                }
            }
            // Copies the parent's background so the fill in OnPaintBackground matches it.
            BackColor = Parent.BackColor;
        }
        /// <summary>
        /// The IListBouton members forward to the inherited Button properties and Click event, so
        /// code using the interface sees the same state as the control.
        /// </summary>
        bool IListBouton.Enabled { get => Enabled; set => Enabled = value; }
        int IListBouton.ImageIndex { get => ImageIndex; set => ImageIndex = value; }
        ImageList IListBouton.ImageList => ImageList;
        Image IListBouton.Image => Image;
        event EventHandler IListBouton.Click
        {
            add
            {
                Click += value;
            }
            remove
            {
                Click -= value;
            }
        }
    }
}
