/*
 * Draws a button with an icon on the left and, unless the icon-only mode is set, a title beside
 * it. The background is the dark theme colour when selected and a base colour otherwise, with a
 * dotted frame when focused or a thick frame when it is the default button. SizePanel sets the
 * height from the icon size and then either makes the control square or sizes its width to the
 * measured title. ColorPaint refills the three ImageAttributes that OnPaint chooses between when
 * it draws the icon.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using TemplateObjet;
using utilitaires;

namespace MelnoBex.Block
{
    public class VPicActionBouton : VChoixBouton
    {
        [DefaultValue(false), Description("Affiche seulement l'icône"), Category("VPicActionBouton")]
        public bool IconOnly
        {
            get { return _IconOnly; }
            set
            {
                _IconOnly = value;
                // Resizing at once switches the control between a square and a width measured from
                // the title.
                SizePanel();
            }
        }
        [Description("Icone en important"), DefaultValue(false), Category("VChoixBouton")]
        public bool RedIcone
        {
            get { return _RedIcone; }
            // Only a repaint is needed, because the size does not depend on this flag.
            set { _RedIcone = value; Invalidate(); }
        }

        /// <summary>
        /// Filled in ColorPaint from the dark theme colour, crimson and white. OnPaint uses red
        /// when selected with RedIcone set, white when selected, and normal otherwise.
        /// </summary>
        ImageAttributes _IANormal = new ImageAttributes();
        ImageAttributes _IARed = new ImageAttributes();
        ImageAttributes _IAWhite = new ImageAttributes();
        bool _IconOnly = false;
        public int TailleDefaut = 0;
        bool _RedIcone = false;
        /// <summary>
        /// SizePanel sets this margin to 4 for icon sizes up to 32 and to 8 above that, and both
        /// layout and painting use it.
        /// </summary>
        int DistanceIcone = 4;
        public VPicActionBouton()
        {
            // Lets the control take focus, which OnPaint shows with a dotted frame.
            SetStyle(ControlStyles.Selectable, true);
            InitializeComponent();
            SizePanel();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            Color vcolor = MetroColor.FondFoncer();

            Rectangle r = new Rectangle(0, 0, Width, Height);
            // DrawRectangle covers one pixel more than its width and height, so the -7 keeps a
            // frame inset by 3 fully inside the control.
            Rectangle r2 = new Rectangle(3, 3, Width - 7, Height - 7);

            if (_Select)
            {
                e.Graphics.FillRectangle(new SolidBrush(vcolor), r);
            }
            else
                e.Graphics.FillRectangle(new SolidBrush(_Colorbloque), r);

            // When no Image is set, the icon is loaded from the pack on paint, falling back to
            // "Warning" if the name is not found. Once Image is set it is not reloaded.
            if (Image == null && _IconPackImg != "" && _IconPackImg != null)
            {
                Image = LoadResources.LoadPack.Images(_IconPackImg, _IconSize);
                if (Image == null)
                {
                    Image = LoadResources.LoadPack.Images("Warning", _IconSize);
                }
            }
            // The focus frame takes precedence over the default frame. Both are white on a
            // selected background and the dark colour otherwise.
            if (Focused)
            {
                Pen filter;
                if (_Select) filter = new Pen(Color.White); else filter = new Pen(vcolor);

                filter.DashStyle = DashStyle.Dot;
                e.Graphics.DrawRectangle(filter, r2);
            }
            else if (IsDefault)
            {
                if (_Select)
                {
                    e.Graphics.DrawRectangle(new Pen(Color.White, 2), r2);
                }
                else
                {
                    e.Graphics.DrawRectangle(new Pen(vcolor, 2), r2);
                }
            }

            // Centres the icon vertically. With height 40, size 32 and margin 4, y = (40-8-32)/2+4
            // = 4.
            Rectangle ri = new Rectangle(new Point(DistanceIcone, (Height - DistanceIcone * 2 - _IconSize) / 2 + DistanceIcone), new Size(_IconSize, _IconSize));

            // The three points give the upper-left, upper-right and lower-left corners of ri. The
            // source square is the top-left _IconSize pixels of Image.
            if (Image != null)
            {
                // red Icon ?
                if (_Select && _RedIcone) e.Graphics.DrawImage(Image, new Point[] { new Point(ri.X, ri.Y), new Point(ri.X + _IconSize, ri.Y), new Point(ri.X, ri.Y + _IconSize) }, new Rectangle(0, 0, _IconSize, _IconSize), GraphicsUnit.Pixel, _IARed);
                else if (_Select) e.Graphics.DrawImage(Image, new Point[] { new Point(ri.X, ri.Y), new Point(ri.X + _IconSize, ri.Y), new Point(ri.X, ri.Y + _IconSize) }, new Rectangle(0, 0, _IconSize, _IconSize), GraphicsUnit.Pixel, _IAWhite);
                else e.Graphics.DrawImage(Image, new Point[] { new Point(ri.X, ri.Y), new Point(ri.X + _IconSize, ri.Y), new Point(ri.X, ri.Y + _IconSize) }, new Rectangle(0, 0, _IconSize, _IconSize), GraphicsUnit.Pixel, _IANormal); 
            }
            if (!_IconOnly)
            {
                // Uses the same 1.1× font as SizePanel, so the drawn text matches the measured
                // width.
                Font t = new System.Drawing.Font(Font.FontFamily, (float)(Font.SizeInPoints * 1.1));
                StringFormat format = new StringFormat();
                format.LineAlignment = StringAlignment.Center;
                format.Alignment = StringAlignment.Near;
                // Unlike the measuring format, NoWrap is absent, so text can wrap or end in an
                // ellipsis when SizePanel has shrunk the width.
                format.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip;
                format.Trimming = StringTrimming.EllipsisCharacter;
                format.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;  // -- better show the prefix, as it looks nice and is supported on all OSes

                // The text starts after the icon and two margins and keeps one margin on the
                // right. With icon 32 and margin 4, X = 40 and the width is Width-44.
                r.X += (DistanceIcone * 2) + _IconSize;
                r.Y += DistanceIcone;
                r.Width -= (DistanceIcone *3 ) + _IconSize;
                r.Height -= DistanceIcone * 2;
                SolidBrush myBrush = null;
                if (_Select) {
                    myBrush = new SolidBrush(Color.White);
                }
                else
                {
                    myBrush = new SolidBrush(vcolor);
                }
                e.Graphics.DrawString(_TitreInfo, t, myBrush, r, format);
            }
        }
        protected override void ColorPaint(UserConfort UserConfort)
        {
            base.ColorPaint(UserConfort);
            Drawsplus.CalculDisable(ref _IANormal, MetroColor.FondFoncer());
            Drawsplus.CalculDisable(ref _IARed, Color.Crimson);
            Drawsplus.CalculDisable(ref _IAWhite, Color.White);
        }
        internal protected override void SizePanel()
        {
            if (IconSize <= 32) DistanceIcone = 4; else DistanceIcone = 8;
            // Icon 32 gives a height of 4*2+32 = 40. Icon 48 gives 8*2+48 = 64.
            int HeightDefaut = DistanceIcone * 2 + _IconSize;
            if (Height != HeightDefaut)
            {
                Height = HeightDefaut;
            }
            if (_IconOnly && Width != HeightDefaut)
            {
                Width = HeightDefaut;
            }
            else if (!_IconOnly)
            {
                Graphics g = CreateGraphics();
                try
                {
                    Font DefaultFontFamily = new System.Drawing.Font(Font.FontFamily, (float)(Font.SizeInPoints * 1.1));

                    StringFormat format1 = new StringFormat();
                    format1.LineAlignment = StringAlignment.Center;
                    format1.Alignment = StringAlignment.Near;
                    format1.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
                    format1.Trimming = StringTrimming.EllipsisCharacter;
                    format1.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;

                    // The huge width limit combined with NoWrap yields the width of the title on a
                    // single line.
                    SizeF textSize = g.MeasureString(_TitreInfo, DefaultFontFamily, 1000000, format1);
                    // Mirrors the text rectangle in OnPaint: icon, three margins, text, plus 1
                    // pixel.
                    int WDefault = _IconSize + DistanceIcone * 3 + (int)textSize.Width + 1;
                    // Wide buttons are shrunk. When _Actif is set, a width of 300 becomes 300/1.3
                    // → 231; otherwise it becomes 300/1.5 → 201.
                    if (_Actif)
                    {
                        if (WDefault > 250) WDefault = (int)(WDefault / 1.3)  + 1;
                    }
                    else
                    {
                        if (WDefault > 200) WDefault = (int)(WDefault / 1.5)  + 1;
                    }
                    if (Width != WDefault)
                    {
                        Width = WDefault;
                    }
                }
                finally
                {
                    // Releases the Graphics from CreateGraphics even if measuring throws.
                    g.Dispose();
                }
            }
            // Repaints even when the size did not change, since the margin or title may have
            // changed.
            Invalidate();
        }
        protected override void Dispose(bool disposing)
        {
            // components is null unless the designer adds any, so it is disposed only when present
            // and when disposing.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private System.ComponentModel.IContainer components = null;
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ResumeLayout(false);

        }
    }
}
