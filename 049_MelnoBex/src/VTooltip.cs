/*
 * An extender component that wraps a WinForms ToolTip and, when owner drawing is on, paints rich
 * text. The Popup handler builds the final text and stores it in _TextFinal: the title goes first
 * as a bold line, literal backslash-n becomes a newline, and each ?IMG<name> token becomes spaces
 * plus an entry in _Listicone. It then sets the tip size. The Draw handler reads that state,
 * paints the background, renders each line with the style its leading markers select, and draws
 * the icons on top. Draw therefore relies on Popup having run for the same tip. The visual-style
 * renderer and its failure flag are static, so all instances share them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using utilitaires;
using MelnoBex.Templates;

namespace MelnoBex
{
    [ProvideProperty("ToolTip", typeof(Control))]
    [DefaultProperty("ToolTip")]
    //Tooltip permettant les fonctonalités suivante:
    //i) utiliser une police separtement dans le texte
    //iii) Utiliser les tooltips comme des ballons
    //vi) Colorer le texte du tooltip
    //vii) Afficher des icones dans le texte du tooltip
    public class VTooltip : Component, IExtenderProvider
    {
        /// <summary>
        /// Pass-through properties; the title is later prepended in Popup as a bold first line.
        /// </summary>
        public string ToolTipTitle
        {
            get
            {
                return _RealToolTip.ToolTipTitle;
            }
            set
            {
                _RealToolTip.ToolTipTitle = value;
            }
        }

        public int AutoPopDelay
        {
            get
            {
                return _RealToolTip.AutoPopDelay;
            }
            set
            {
                _RealToolTip.AutoPopDelay = value;
            }
        }

        public bool UseAnimation
        {
            get
            {
                return _RealToolTip.UseAnimation;
            }
            set
            {
                _RealToolTip.UseAnimation = value;
            }
        }

        /// <summary>
        /// Style markers recognised only at the start of a line, case-insensitively, by StyleLigne.
        /// They are public static and writable, so changing one changes parsing for every instance.
        /// </summary>
        public static string Gras = "?Gras?";
        public static string Italique = "?Italique?";
        public static string CoulorBlue = "?ColorBlue?";
        public static string CoulorRed = "?ColorRed?";
        protected ToolTip _RealToolTip = new ToolTip();
        /// <summary>
        /// Offset of the text inside the tip bounds; Popup sets it to (5,2).
        /// </summary>
        Point _Taille = new Point();
        string _TextFinal = "";
        private static VisualStyleRenderer _RendererNormal = null;
        /// <summary>
        /// Once set to true it stays true, and every later draw uses the plain background and
        /// border.
        /// </summary>
        private static bool _VisualStyleNotSupported = false;
        /// <summary>
        /// One icon to draw: the image plus its target rectangle in tip coordinates, computed from
        /// line and column offsets in Popup.
        /// </summary>
        private class PIcone
        {
            public Rectangle Rectangle;
            public System.Drawing.Image Image;
        }

        private List<PIcone> _Listicone = new List<PIcone>();
        /// <summary>
        /// A 5×5 colour matrix that keeps RGB unchanged and halves alpha.
        /// </summary>
        private float[][] _MatrixItems = new float[][]
        {
            new float[]{1, 0, 0, 0, 0},
            new float[]{0, 1, 0, 0, 0},
            new float[]{0, 0, 1, 0, 0},
            new float[]{0, 0, 0, 0.5f, 0},
            new float[]{0, 0, 0, 0, 1},
        };

        public event PopupEventHandler EvPopup = null;

        public VTooltip()
        {

            _RealToolTip.Draw += RealToolTip_Draw;
            _RealToolTip.Popup += RealToolTip_Popup;
            // OwnerDraw is enabled only when ThemeRoutines reports an active theme (1). Otherwise
            // the native tooltip paints the text, and markers and icon tokens are not interpreted
            // by Draw.
            if (ThemeRoutines.IsThemeActive() == 1)
                _RealToolTip.OwnerDraw = true;
            _StrFormat.Alignment = StringAlignment.Near;
            _StrFormat.LineAlignment = StringAlignment.Near;
            _StrFormat.Trimming = StringTrimming.Word;

        }

        /// <summary>
        /// Only the Width (400) is used, as the wrap width when measuring lines.
        /// </summary>
        Rectangle _RefR = new Rectangle(0, 0, 400, 10000);

        private StringFormat _StrFormat = new StringFormat();

        /// <summary>
        /// Despite its name, returns width and height. Each newline-separated line is stripped of
        /// markers, measured in its own font at the 400 px wrap width, and the heights are summed
        /// while the widest line plus 1 is kept. Lines of 120×15 and 80×15 give 121×30.
        /// </summary>
        private SizeF EstimateWidth(Graphics g, string txt)
        {
            SizeF s = new SizeF();
            s = new SizeF();
            string[] Arr = txt.Split('\n');
            int Height = 0;
            foreach (var str in Arr)
            {
                Font f;
                Brush b;
                string ft = StyleLigne(str, out f, out b);
                Size sz = g.MeasureString(ft, f, _RefR.Width, _StrFormat).ToSize();
                Height += sz.Height;
                if (s.Width < sz.Width + 1)
                    s.Width = sz.Width + 1;
                s.Height = Height;
            }
            return s;
        }

        private void RealToolTip_Popup(object sender, PopupEventArgs e)
        {
            if (EvPopup != null)
                EvPopup(this, e);

            // The renderer is created lazily; a failure sets the flag so no further attempts are
            // made.
            if (_RendererNormal == null)
            {
                try
                {
                    if (_VisualStyleNotSupported == false)
                        _RendererNormal = new VisualStyleRenderer(VisualStyleElement.ToolTip.Standard.Normal);
                }
                catch
                {
                    _VisualStyleNotSupported = true;
                }
            }
            // Text is measured with the associated control's Graphics, which is disposed after
            // sizing.
            using (Graphics g = e.AssociatedControl.CreateGraphics())
            {
                string ToolTip = _RealToolTip.GetToolTip(e.AssociatedControl);
                if (_RealToolTip.ToolTipTitle.Length > 0)
                    ToolTip = Gras + _RealToolTip.ToolTipTitle + "\n" + ToolTip;

                // Turns the two-character sequence backslash-n into a real line break.
                ToolTip = ToolTip.Replace("\\n", "\n");

                int indeximg = ToolTip.IndexOf("?IMG<");
                int decalageligne = 0;
                int decalagecolonne = 0;
                _Listicone.Clear();
                if (indeximg >= 0)
                {
                    // The space width decides how many spaces stand in for a 16 px icon. With a
                    // space 4 px wide, trunc(16/4)+1 = 5 spaces, or 20 px. The space height is
                    // used as the line height for icon rows.
                    SizeF space = EstimateWidth(g, " ");
                    int multiplicateur = Convert.ToInt32(Math.Truncate(16 / space.Width) + 1);
                    string txt = "";
                    // The scan stops five characters short so the five-character lookahead stays
                    // in range. Those of the last five characters that no icon took are appended
                    // unchanged afterwards.
                    int i;
                    for (i = 0; i < Math.Max(ToolTip.Length - 5, 0); i++)
                    {
                        char c = ToolTip[i];
                        if (ToolTip.Substring(i, 5) == "?IMG<")
                        {
                            // A token with no closing '>' stops the scan; the tail from that token
                            // onward is appended unchanged below.
                            indeximg = ToolTip.IndexOf('>', i + 5);
                            if (indeximg < 0)
                                break;
                            PIcone icone = new PIcone();
                            // The image name is the text between "?IMG<" and '>'.
                            icone.Image = LoadResources.LoadPack.Images(ToolTip.Substring(i + 5, indeximg - i - 5));
                            // The icon box starts at the running column offset + 4 and at line
                            // index × line height + 2, and is as wide as the padding spaces.
                            icone.Rectangle = new Rectangle(decalagecolonne + 4, decalageligne * (int)space.Height + 2, (int)(space.Width * multiplicateur), (int)space.Height);
                            decalagecolonne += icone.Rectangle.Width;
                            txt += "".PadLeft(multiplicateur);
                            // Moves i to the '>' so the loop increment resumes just after the
                            // token.
                            i += indeximg - i;
                            _Listicone.Add(icone);
                        }
                        else if (c == '\n')
                        {
                            decalageligne++;
                            txt += c.ToString();
                            decalagecolonne = 0;
                        }
                        else
                        {
                            // Column offsets are accumulated char by char from measured widths, so
                            // icon placement follows the estimated text layout.
                            decalagecolonne += (int)EstimateWidth(g, c.ToString()).Width;
                            txt += c.ToString();
                        }
                    }
                    if (ToolTip.Length - 5 > 0)
                        txt += ToolTip.Substring(Math.Max(i, ToolTip.Length - 5));

                    ToolTip = txt;
                }

                _TextFinal = ToolTip;
                // Pads the measured text by 10 px in width and 4 px in height in either case.
                Size TailleToolTip = EstimateWidth(g, ToolTip).ToSize();
                if (_VisualStyleNotSupported)
                    e.ToolTipSize = new Size(TailleToolTip.Width + 10, TailleToolTip.Height + 4);
                else
                    e.ToolTipSize = new Size(TailleToolTip.Width + 10, TailleToolTip.Height + 4);
                // Half the padding, so the text sits centred inside the added margin.
                _Taille = new Point(5, 2);
            }
        }

        private void RealToolTip_Draw(object sender, DrawToolTipEventArgs e)
        {
            // Any exception inside is caught and discarded, so painting simply stops where it
            // failed.
            try
            {
                try
                {
                    // The first failure of the themed background flips to the plain background and
                    // border from then on.
                    if (_VisualStyleNotSupported == false)
                    {
                        if (_RendererNormal == null)
                        {
                            _RendererNormal = new VisualStyleRenderer(VisualStyleElement.ToolTip.Standard.Normal);
                        }
                        _RendererNormal.DrawBackground(e.Graphics, e.Bounds);
                    }
                }
                catch
                {
                    _VisualStyleNotSupported = true;
                }

                if (_VisualStyleNotSupported)
                {
                    e.DrawBackground();
                    e.DrawBorder();
                }

                // Running top coordinate of the next line, starting at the bounds top plus the
                // text offset.
                int LargeurOccupe = e.Bounds.Top + _Taille.Y;
                string[] Arr = _TextFinal.Split('\n');
                foreach (string ligne in Arr)
                {
                    Font font;
                    Brush brush;
                    string FormatedText = StyleLigne(ligne, out font, out brush);
                    // The raw line, markers included, is measured; EstimateWidth strips the
                    // markers itself, so the box matches the drawn text.
                    Size TailleMorceauDeText = EstimateWidth(e.Graphics, ligne).ToSize();
                    Rectangle Position = new Rectangle(e.Bounds.Left + _Taille.X, LargeurOccupe, TailleMorceauDeText.Width, TailleMorceauDeText.Height);
                    e.Graphics.DrawString(FormatedText, font, brush, Position, _StrFormat);
                    LargeurOccupe += TailleMorceauDeText.Height;
                }

                // Icons are drawn after the text, over the blank spaces reserved for them.
                foreach (PIcone item in _Listicone)
                {
                    Rectangle DestPlage = new Rectangle();
                    Rectangle OrigPlage = new Rectangle();
                    ImageAttributes imgAttribute = new ImageAttributes();
                    Point[] Coord = new Point[3];
                    Rectangle dd = item.Rectangle;
                    // A square one line high, centred horizontally in the icon box. A box 20 wide
                    // and 15 high gives a 15×15 square offset by 2 px.
                    DestPlage = new Rectangle(dd.Left + (dd.Width - dd.Height) / 2, dd.Top, dd.Height, dd.Height);
                    // Deux cas dans le premier l'image est plus petite que la fenetre d'arriver
                    // Dans le second l'image est plus grande que la fenetre d'arriver
                    OrigPlage = new Rectangle((item.Image.Width - dd.Height) / 2, (item.Image.Height - dd.Height) / 2, dd.Height, dd.Height);
                    if (item.Image.Width - dd.Height >= 0)
                        OrigPlage = new Rectangle((item.Image.Width - dd.Height) / 2, (item.Image.Height - dd.Height) / 2, dd.Height, dd.Height);

                    // Three points give the destination's upper-left, upper-right and lower-left
                    // corners, so DrawImage scales the source square into DestPlage. The source
                    // square is centred in the image: a 32×32 image with a 15 px line gives
                    // (8,8,15,15).
                    Coord[0].X = DestPlage.X;
                    Coord[0].Y = DestPlage.Y;
                    Coord[1].X = DestPlage.X + DestPlage.Width;
                    Coord[1].Y = DestPlage.Y;
                    Coord[2].X = DestPlage.X;
                    Coord[2].Y = DestPlage.Y + DestPlage.Height;
                    e.Graphics.DrawImage(item.Image, Coord, OrigPlage, GraphicsUnit.Pixel, imgAttribute);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts from the window font and the InfoText brush. Each pass strips whichever of bold,
        /// italic, blue and red prefixes appear, in that order, and stops after a pass finds none,
        /// for at most five passes. "?Gras??ColorRed?Total" yields a bold font, a red brush and
        /// "Total". new Font(font, style) replaces the style, so "?Gras??Italique?" ends italic
        /// only.
        /// </summary>
        private string StyleLigne(string Text, out Font font, out Brush brush)
        {
            string txt = Text;
            font = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre;
            brush = SystemBrushes.InfoText;

            for (int i = 0; i <= 4; i++)
            {
                int res = 0;
                if (txt.StartsWith(Gras, StringComparison.OrdinalIgnoreCase))
                {
                    txt = txt.Substring(Gras.Length);
                    font = new Font(font, FontStyle.Bold);
                    res++;
                }

                if (txt.StartsWith(Italique, StringComparison.OrdinalIgnoreCase))
                {
                    txt = txt.Substring(Italique.Length);
                    font = new Font(font, FontStyle.Italic);
                    res++;
                }

                if (txt.StartsWith(CoulorBlue, StringComparison.OrdinalIgnoreCase))
                {
                    brush = new SolidBrush(Color.Blue);
                    txt = txt.Substring(CoulorBlue.Length);
                    res++;
                }

                if (txt.StartsWith(CoulorRed, StringComparison.OrdinalIgnoreCase))
                {
                    brush = new SolidBrush(Color.Red);
                    txt = txt.Substring(CoulorRed.Length);
                    res++;
                }
                if (res == 0)
                    break;
            }
            return txt;
        }

        /// <summary>
        /// Any Control may receive the ToolTip property; everything else is refused.
        /// </summary>
        public bool CanExtend(object target)
        {
            if (target is Control && (target is VTooltip == false))
            {
                return true;
            }
            else
                return false;
        }



        public string GetToolTip(Control control)
        {
            // Returns the stored text as given, markers and tokens included.
            return _RealToolTip.GetToolTip(control);
        }


        /// <summary>
        /// Controls implementing IMelnoBexTooltipBindable supply their own text, and the value
        /// passed in is ignored for them.
        /// </summary>
        public void SetToolTip(Control control, string value)
        {
            string gg = value;
            if (control is IMelnoBexTooltipBindable)
                gg = (control as IMelnoBexTooltipBindable).GetToolTip();
            _RealToolTip.SetToolTip(control, gg);
        }

        /// <summary>
        /// With Force true, the given value is kept even for bindable controls.
        /// </summary>
        public void SetToolTip(Control control, string value,bool Force)
        {
            string gg = value;
            if (control is IMelnoBexTooltipBindable && Force==false)
                gg = (control as IMelnoBexTooltipBindable).GetToolTip();
            _RealToolTip.SetToolTip(control, gg);
        }


        public void RemoveAll()
        {
            _RealToolTip.RemoveAll();
        }

        public void Show(string Text, IWin32Window Window)
        {
            _RealToolTip.Show(Text, Window);
        }

        public void Show(string Text, IWin32Window Window, int Duration)
        {
            _RealToolTip.Show(Text, Window, Duration);
        }
        public void Show(string Text, IWin32Window Window, int Duration, bool IsBalloon)
        {
            // IsBalloon stays set on the inner tooltip, so later Show calls without this parameter
            // keep the same shape.
            _RealToolTip.IsBalloon = IsBalloon;
            _RealToolTip.Show(Text, Window, Duration);
        }
        public void Show(string Text, IWin32Window Window, Point Point)
        {
            _RealToolTip.Show(Text, Window, Point);
        }
        public void Show(string Text, IWin32Window Window, int X, int Y)
        {
            _RealToolTip.Show(Text, Window, X, Y);
        }

        public void Show(string Text, IWin32Window Window, Point Point, int Duration)
        {
            _RealToolTip.Show(Text, Window, Point, Duration);
        }
        public void Show(string Text, IWin32Window Window, int X, int Y, int Duration)
        {
            _RealToolTip.Show(Text, Window, X, Y, Duration);
        }


        public void Show(string Text, IWin32Window Window, int X, int Y, int Duration, bool IsBalloon)
        {
            _RealToolTip.IsBalloon = IsBalloon;
            _RealToolTip.Show(Text, Window, X, Y, Duration);
        }

        public void Hide(IWin32Window Window)
        {
            _RealToolTip.Hide(Window);
        }
    }

}
