/*
 * Owner-draws classic WinForms menu items in colours and a font taken from CurrentUser.Params
 * theme settings, and wraps a Menu's item collection so that adding a VMMenuItem hooks its
 * DrawItem and MeasureItem handlers and turns on OwnerDraw. Windows calls MeasureItem first, which
 * refreshes the cached colours through UpdateIU and sizes the item. DrawItem then paints the
 * background, then an icon or a check glyph, then the caption and shortcut. For a VMainMenu, the
 * item at index 0 also fills the whole bar, redraws the other items in a wrapping grid, and
 * subscribes once to the form's Resize so the bar is redrawn. The file also declares several thin
 * control subclasses.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using System.ComponentModel;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms.VisualStyles;
using System.Drawing.Text;

using utilitaires;
using Parametre;
using LoadResources;

namespace MelnoBex
{
    /// <summary>
    /// Wraps the item collection of the Menu passed to the constructor. The cached colours and
    /// flags below are read by the draw handler and refreshed from the current theme by UpdateIU on
    /// every measure pass.
    /// </summary>
    public class  VMMenuItemCollection : System.Windows.Forms.Menu.MenuItemCollection
    {
        #region Attributes privée
        /// <summary>
        /// Defaults are system colours and apply until UpdateIU finds CurrentUser.Params outside
        /// design mode.
        /// </summary>
        private Color _ColorBar = SystemColors.Highlight;
        private Color _ColorText = SystemColors.MenuText;
        private Color _ColorSelect = SystemColors.Highlight;
        private Color _ColorFond1 = SystemColors.Control;
        private Color _ColorFond2 = SystemColors.ControlLightLight;
        private Color _ColorFond = SystemColors.Menu;
        /// <summary>
        /// When true, the draw handler paints a 22-pixel strip in _ColorBar at the left of each
        /// unselected submenu item.
        /// </summary>
        private Boolean _PetiteBar = true;
        private Boolean _Degrader = true;

        /// <summary>
        /// Set after the first main-menu draw subscribes window_Resize, so that each collection
        /// subscribes only once.
        /// </summary>
        private Boolean _ContoleSize = false;

        /// <summary>
        /// Owner menu given to the constructor; every Add and IndexOf overload works on its
        /// MenuItems.
        /// </summary>
        internal Menu _Menu = null;


	    #endregion

        #region Attribute d'UxTheme
        /// <summary>
        /// Static, so one set of theme renderers is shared by every collection. Each is created
        /// lazily on the first draw while a visual-style theme is active, and stays null if no
        /// theme was active then.
        /// </summary>
        internal static VisualStyleRenderer _RendererRCheckedNormal = null;
        internal static VisualStyleRenderer _RendererRUncheckedNormal = null;
        internal static VisualStyleRenderer _RendererRCheckedDisabled = null;
        internal static VisualStyleRenderer _RendererRUncheckedDisabled = null;
        internal static VisualStyleRenderer _RendererCheckedNormal = null;
        internal static VisualStyleRenderer _RendererUncheckedNormal = null;
        internal static VisualStyleRenderer _RendererCheckedDisabled = null;
        internal static VisualStyleRenderer _RendererUncheckedDisabled = null;
        [DllImport("user32")]
        public static extern int UpdateWindow(IntPtr hwnd);
        [DllImport("user32.dll", ExactSpelling=true, CharSet=CharSet.Auto)]
        public static extern bool DrawMenuBar(HandleRef hWnd);
        #endregion

        #region Méthodes privées
        /// <summary>
        /// DrawItem handler for every item added through Add(VMMenuItem). It paints in three
        /// stages: background for the item's state, then an icon or check glyph for submenu items,
        /// then the caption or a separator line.
        /// </summary>
        private void menuItem1_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
        {
            // Renderers are built only when the theme check returns 1; the glyph code later skips
            // drawing if the chosen renderer is still null.
            if (ThemeRoutines.IsThemeActive()==1)
            {
                if (_RendererRCheckedNormal == null)
                    _RendererRCheckedNormal = new VisualStyleRenderer(VisualStyleElement.Button.RadioButton.CheckedNormal);
                if (_RendererRUncheckedNormal == null)
                    _RendererRUncheckedNormal = new VisualStyleRenderer(VisualStyleElement.Button.RadioButton.UncheckedNormal);
                if (_RendererRCheckedDisabled == null)
                    _RendererRCheckedDisabled = new VisualStyleRenderer(VisualStyleElement.Button.RadioButton.CheckedDisabled);
                if (_RendererRUncheckedDisabled == null)
                    _RendererRUncheckedDisabled = new VisualStyleRenderer(VisualStyleElement.Button.RadioButton.UncheckedDisabled);
                if (_RendererCheckedNormal == null)
                    _RendererCheckedNormal = new VisualStyleRenderer(VisualStyleElement.Button.CheckBox.CheckedNormal);
                if (_RendererUncheckedNormal == null)
                    _RendererUncheckedNormal = new VisualStyleRenderer(VisualStyleElement.Button.CheckBox.UncheckedNormal);
                if (_RendererCheckedDisabled == null)
                    _RendererCheckedDisabled = new VisualStyleRenderer(VisualStyleElement.Button.CheckBox.CheckedDisabled);
                if (_RendererUncheckedDisabled == null)
                    _RendererUncheckedDisabled = new VisualStyleRenderer(VisualStyleElement.Button.CheckBox.UncheckedDisabled);
            }

            // Any caption whose first character is '-' is drawn as a separator line at the end,
            // not as text.
            Boolean txt=true;
            if (((MenuItem)(sender)).Text.Length>0 && ((MenuItem)(sender)).Text.Substring(0,1)=="-")
                txt=false;
            // Top-level items on a VMainMenu bar get a different layout from dropdown items
            // throughout the method.
            Boolean ismainmenu=(((MenuItem)(sender)).Parent is VMainMenu);
            SolidBrush brush; SolidBrush Textbrush = new SolidBrush(_ColorText);
            // HotLight or Selected picks the highlighted look; all other states go to the
            // plain-background branch.
            if ((e.State & (DrawItemState.HotLight | DrawItemState.Selected)) != 0)
            {
                // A selected main-menu item gets a shadow strip on its right and a flat body with
                // borders on the left, top and right only.
                if ((e.State & DrawItemState.Selected)!=0 && ismainmenu)
                {
                    // Example: bounds Left 0, Width 60, Height 20 gives a shadow at X 51, Y 3, 7
                    // wide and 17 high. The gradient runs horizontally from black to transparent.
                    System.Drawing.Rectangle ombre = new Rectangle(e.Bounds.Left + e.Bounds.Width-9, e.Bounds.Top+3, 7, e.Bounds.Height-3);
                    brush = new SolidBrush(_ColorFond);
                    if (ombre.Width>0 && ombre.Height>0)
                    {
                        System.Drawing.Drawing2D.LinearGradientBrush lb = new System.Drawing.Drawing2D.LinearGradientBrush(ombre, Color.Black, Color.Transparent, 0.0f, false);
                        e.Graphics.FillRectangle(lb, ombre);
                    }
                    // Same bounds, body 55 wide, so the last 5 pixels show the shadow.
                    ombre = new Rectangle(e.Bounds.Left , e.Bounds.Top, e.Bounds.Width-5, e.Bounds.Height);
                    e.Graphics.FillRectangle(brush, ombre);
                    ControlPaint.DrawBorder3D(e.Graphics, ombre,Border3DStyle.Flat , Border3DSide.Left | Border3DSide.Top | Border3DSide.Right);
                }
                else
                {
                    // A dropdown item gets its background filled before the selection shape is
                    // drawn over it; the main menu bar skips this fill.
                    if (!ismainmenu)
                    {
                        brush = new SolidBrush(_ColorFond);
                        e.Graphics.FillRectangle(brush, e.Bounds);
                    }
                    Color c1; Color c2;
                    // ColorCalcul derives the two extra colours from _ColorSelect that both
                    // selection painters take.
                    Drawsplus.ColorCalcul(_ColorSelect,  out c1, out c2, false);
                    if (!ismainmenu)
                        Drawsplus.DrawMenu(e.Graphics, _ColorSelect, c1, c2, e.Bounds);
                    else Drawsplus.DrawBull(e.Graphics, _ColorSelect, c1, c2, new Rectangle[1]{e.Bounds});

                }
            }
            else
            { 
                if (!ismainmenu)
                {
                    brush = new SolidBrush(_ColorFond);
                    e.Graphics.FillRectangle(brush, e.Bounds);

                    // The 22-pixel strip sits under the icon or check glyph, which are drawn
                    // within the first 20-odd pixels, and the text starts at Left+25.
                    if (_PetiteBar)
                    {	
                        SolidBrush b = new SolidBrush(_ColorBar);
                        e.Graphics.FillRectangle(b, e.Bounds.Left, e.Bounds.Top, 22, e.Bounds.Height);
                    }
                }
                else
                {
                    // GetForm can return null, for example before the menu is attached to a form;
                    // nothing is painted then.
                    Form window =((MenuItem)(sender)).GetMainMenu().GetForm();
                    if (window!=null)
                    {
                        // The first item's Top is stored on the VMainMenu as _Top, the vertical
                        // origin of the whole bar, and is read by the later items.
                        if (e.Index==0)
                            ((VMainMenu)((MenuItem)(sender)).GetMainMenu())._Top = e.Bounds.Top;

                        // Subscribes to the form's Resize once, so that resizing makes Windows
                        // redraw the bar and re-run this layout.
                        if (!_ContoleSize )
                        {
                            window.Resize+=new EventHandler(window_Resize);
                            _ContoleSize=true;
                        }
                        // Integer number of whole item rows in the part of the window outside the
                        // client area, below _Top. Example: window Height 600, client Height 520,
                        // _Top 30, item Height 20 gives (600-520-30)/20 = 2 rows, so HUtil is 40.
                        int Borne_Inf = ((window.Height-window.ClientRectangle.Height-((VMainMenu)((MenuItem)(sender)).GetMainMenu())._Top)/e.Bounds.Height);
                        int HUtil= e.Bounds.Height*Borne_Inf;
                        System.Drawing.Rectangle rect;
                        rect = new Rectangle(0, ((VMainMenu)((MenuItem)(sender)).GetMainMenu())._Top, window.Width, HUtil);
                        if (rect.Width>0 && rect.Height>0)
                        {
                            // The bar background uses the theme's ParamsCouleurfond1 directly, not
                            // the cached _ColorFond1.
                            System.Drawing.Brush b = new SolidBrush(CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond1);
                            if (e.Index==0)
                            {
                                // Only item 0 fills the full bar width across all rows, so the
                                // area between and after items is repainted once per pass.
                                rect = new Rectangle(e.Bounds.Left, ((VMainMenu)((MenuItem)(sender)).GetMainMenu())._Top, window.DisplayRectangle.Width, HUtil);
                                // Fills through a second Graphics built on the HDC. The Graphics
                                // is disposed before ReleaseHdc, and e.Graphics is not used while
                                // the HDC is held.
                                IntPtr lpDC = e.Graphics.GetHdc();
                                System.Drawing.Graphics g = System.Drawing.Graphics.FromHdc(lpDC);
                                g.FillRectangle(b, rect);
                                g.Dispose();
                                e.Graphics.ReleaseHdc(lpDC);


                                // Layout cursor for redrawing items 1..Count-1. Each row starts at
                                // item 0's top and each item is placed after item 0's right edge.
                                int HGrille=e.Bounds.Height, TopGrille=e.Bounds.Y, PositX=e.Bounds.X+e.Bounds.Width;
                                VMMenuItem m1 = this[0];
                                System.Windows.Forms.MeasureItemEventArgs mietm1= new MeasureItemEventArgs(e.Graphics, 0);
                                m1.PaintOnMeasureItem(mietm1);
                                // Espace is the padding Windows added to item 0 beyond its
                                // measured width, and every later item gets the same padding.
                                // Example: bounds Width 50, measured 40, so Espace is 10.
                                int Espace = (e.Bounds.Width-mietm1.ItemWidth);
                                for (int i=1; i<Count;i++)
                                {
                                    VMMenuItem m = this[i];
                                    if (m != null && m.Visible)
                                    {
                                        System.Windows.Forms.MeasureItemEventArgs mi= new MeasureItemEventArgs(e.Graphics, i);
                                        m.PaintOnMeasureItem(mi);
                                        System.Drawing.Rectangle rt;
                                        rt = new Rectangle();
                                        // HGrille is set to 0 on a wrap and restored to the item
                                        // height here, so a wrap always advances by one item
                                        // height.
                                        if (HGrille<e.Bounds.Height)
                                        {
                                            HGrille = e.Bounds.Height;
                                        }
                                        // Wraps when the item would pass the form's display width.
                                        // Example: Espace 10, PositX 120, measured 200, display
                                        // width 300: 320 > 300, so the item moves to the next row
                                        // at X = Left.
                                        if (window.DisplayRectangle.Width<(mi.ItemWidth+PositX))
                                        {
                                            TopGrille += HGrille;
                                            HGrille=0;
                                            PositX=e.Bounds.Left;
                                        }
                                        rt.Y = TopGrille;
                                        rt.X = PositX;
                                        rt.Width = mi.ItemWidth + Espace;
                                        rt.Height = e.Bounds.Height;
                                        PositX += mi.ItemWidth + Espace;
				
                                        // Redraws each visible VMMenuItem through PaintOnDrawItem
                                        // in the computed cell, always with state None, so hover
                                        // or selection on those items is not shown by this pass.
                                        // Null or hidden items are skipped and take no space.
                                        System.Windows.Forms.DrawItemEventArgs de = new DrawItemEventArgs(e.Graphics, CurrentUser.Params.LocalComportement.Theme.ParamsFontMenu, rt, i, DrawItemState.None);
                                        m.PaintOnDrawItem(de);
                                    }
                                }
                            }
                            else
                            {
                                // Items other than 0 only fill their own bounds, because item 0
                                // has already drawn the full bar.
                                e.Graphics.FillRectangle(b, e.Bounds);
                            }
                        }
                    }
                }
            }
            if (txt)
            {
                RectangleF zoneText; StringFormat stringFormat;
                if (!ismainmenu)
                {
                    // Icon sources in order: the main menu's IconMenu list when IndexIcon is 0 or
                    // more, then an existing Image, then a named icon-pack image. When IndexIcon
                    // is set but not below Images.Count, no other source is tried and Image keeps
                    // its earlier value.
                    if (((VMMenuItem)(sender)).GetMainMenu().IconMenu!=null && !(((VMMenuItem)(sender)).IndexIcon<0))
                    {
                        if (((VMMenuItem)(sender)).IndexIcon <((VMMenuItem)(sender)).GetMainMenu().IconMenu.Images.Count)
                        {
                            ((VMMenuItem)(sender)).Image = (Bitmap) ((VMMenuItem)(sender)).GetMainMenu().IconMenu.Images[((VMMenuItem)(sender)).IndexIcon];
                        }
                    }else
                    if (((VMMenuItem)(sender)).Image !=null)
                    {
                        ((VMMenuItem)(sender)).Image =  (Bitmap)((VMMenuItem)(sender)).Image;
                    }
                    else if (((VMMenuItem)(sender)).ImageFromIconPack!=null)
                    {
                        // Only a non-blank name is looked up, at 16 pixels.
                        if ( ((VMMenuItem)(sender)).ImageFromIconPack.Trim() !="")
                        {
                            ((VMMenuItem)(sender)).Image = (Bitmap)LoadPack.Images(((VMMenuItem)(sender)).ImageFromIconPack, 16);
                            // A failed lookup clears the name, so the pack is not searched again
                            // on later draws.
                            if (((VMMenuItem)(sender)).Image ==null)
                            {
                                ((VMMenuItem)(sender)).ImageFromIconPack="";
                            }
                        }
                    }
                    if (((VMMenuItem)(sender)).Image != null)
                    {
                        Image image = ((VMMenuItem)(sender)).Image;
                        Rectangle dest = new Rectangle();
                        Rectangle source = new Rectangle();
                        System.Drawing.Imaging.ImageAttributes attributes = new ImageAttributes();
                        Point[] destinationPoints = new Point[3] ;
                        // Unselected or disabled items draw the icon once at the left edge.
                        // Selected enabled items draw it twice, offset, to look raised.
                        if ((e.State&DrawItemState.Selected) == 0 || !((MenuItem)(sender)).Enabled)
                        {
                            dest.X = e.Bounds.Left;
                            dest.Y = e.Bounds.Top +3 ;
                            dest.Width = e.Bounds.Height-6;
                            dest.Height = e.Bounds.Height-6; 
                            // The icon is a square of side bounds Height-6, cut from the image
                            // centre. Example: Height 22 gives side 16, and a 16x16 image gives
                            // source (0,0,16,16). A 32x32 image gives its centre 16x16.
                            source = new Rectangle( (image.Width - dest.Height)/2, (image.Height -dest.Height)/2, dest.Height, dest.Height);
                            destinationPoints[0].X = dest.X;
                            destinationPoints[0].Y = dest.Y;
                            destinationPoints[1].X = dest.X + dest.Width;
                            destinationPoints[1].Y = dest.Y;
                            destinationPoints[2].X = dest.X;
                            destinationPoints[2].Y = dest.Y + dest.Height;
                            // Disabled items are tinted with GrayText through the attributes built
                            // by CalculDisable.
                            if (!((MenuItem)(sender)).Enabled)
                            {
                                Drawsplus.CalculDisable(ref attributes, SystemColors.GrayText);
                            }
                            e.Graphics.DrawImage(image, destinationPoints, source , GraphicsUnit.Pixel, attributes);
                        }
                        else 
                        {
                            // First pass: the icon tinted through CalculDisable with Black, drawn
                            // one pixel right and down of the second pass.
                            dest.X = e.Bounds.Left+3;
                            dest.Y = e.Bounds.Top+3;
                            dest.Width = e.Bounds.Height-6;
                            dest.Height = e.Bounds.Height -6; 
                            source = new Rectangle((image.Width - dest.Height)/2, (image.Height -dest.Height)/2, dest.Height, dest.Height);
                            Drawsplus.CalculDisable(ref attributes, Color.Black);
                            destinationPoints[0].X = dest.X;
                            destinationPoints[0].Y = dest.Y;
                            destinationPoints[1].X = dest.X + dest.Width;
                            destinationPoints[1].Y = dest.Y;
                            destinationPoints[2].X = dest.X;
                            destinationPoints[2].Y = dest.Y + dest.Height;
                            e.Graphics.DrawImage(image, destinationPoints, source , GraphicsUnit.Pixel, attributes);
                            // Resets the colour matrix to identity, so the second pass draws the
                            // icon in its own colours at Left+2, Top+2, over the tinted copy.
                            attributes.ClearColorMatrix();
                            dest.X = e.Bounds.Left+2;
                            dest.Y = e.Bounds.Top +2;
                            source = new Rectangle( (image.Width - dest.Height)/2, (image.Height -dest.Height)/2, dest.Height, dest.Height);
                            destinationPoints[0].X = dest.X;
                            destinationPoints[0].Y = dest.Y;
                            destinationPoints[1].X = dest.X + dest.Width;
                            destinationPoints[1].Y = dest.Y;
                            destinationPoints[2].X = dest.X;
                            destinationPoints[2].Y = dest.Y + dest.Height;
                            e.Graphics.DrawImage(image, destinationPoints, source , GraphicsUnit.Pixel, attributes);
                        }
                    }
                    else
                    {
                        // Without an icon, a check or radio glyph is drawn only when ActiveChecked
                        // is set, in the same square the icon would use.
                        if (((VMMenuItem)(sender)).ActiveChecked) 
                        {
                            Rectangle rect=new Rectangle();
                            rect.X = e.Bounds.Left+3;
                            rect.Y = e.Bounds.Top+3;
                            rect.Width = e.Bounds.Height-6;
                            rect.Height = e.Bounds.Height-6; 
                            // Picks one of the eight shared renderers by RadioCheck, Enabled and
                            // Checked.
                            if (ThemeRoutines.IsThemeActive()==1)
                            {
                                System.Windows.Forms.VisualStyles.VisualStyleRenderer renderer= null;
                                if (((MenuItem)(sender)).RadioCheck) 
				{
                                    if (((MenuItem)(sender)).Enabled)
                                    {
                                        try
                                        {
                                            if (((MenuItem)(sender)).Checked)
                                            {
                                                renderer=(VisualStyleRenderer)_RendererRCheckedNormal;
                                            }
                                            else
                                            {
                                                renderer=(VisualStyleRenderer)_RendererRUncheckedNormal;
                                            }
                                        }catch{}
                                    }
                                    else
                                    {
                                        try
                                        {
                                            if (((MenuItem)(sender)).Checked)
                                            {
                                                renderer=(VisualStyleRenderer)_RendererRCheckedDisabled;
                                            }
                                            else
                                            {
                                                renderer=(VisualStyleRenderer)_RendererRUncheckedDisabled;
                                            }
                                        }catch{}
                                    }
                                }
                                else 
				{
                                    if (((MenuItem)(sender)).Enabled)
                                    {
                                        try
                                        {
                                            if (((MenuItem)(sender)).Checked)
                                            {
                                                renderer=(VisualStyleRenderer)_RendererCheckedNormal;
                                            }
                                            else
                                            {
                                                renderer=(VisualStyleRenderer)_RendererUncheckedNormal;
                                            }
                                        }catch{}
                                    }
                                    else
                                    {
                                        try
                                        {
                                            if (((MenuItem)(sender)).Checked)
                                            {
                                                renderer=(VisualStyleRenderer)_RendererCheckedDisabled;
                                            }
                                            else
                                            {
                                                renderer=(VisualStyleRenderer)_RendererUncheckedDisabled;
                                            }
                                        }catch{}
                                    }
                                }
                                // A null renderer draws nothing, which happens when themes were
                                // inactive at the first draw.
                                if (renderer!=null) renderer.DrawBackground(e.Graphics, rect);
                            }
                            else
                            {
                                // Without a theme, ControlPaint draws a flat glyph, Inactive when
                                // the item is disabled and Checked when it is checked.
                                ButtonState b ;
                                if (((MenuItem)(sender)).Enabled)
                                    b = ButtonState.Normal;
                                else
                                    b = ButtonState.Inactive;
                                if (((MenuItem)(sender)).Checked) 
			        {
                                    if (!((MenuItem)(sender)).RadioCheck)
                                        ControlPaint.DrawCheckBox(e.Graphics, rect, ButtonState.Checked | ButtonState.Flat | b);
                                    else
                                        ControlPaint.DrawRadioButton(e.Graphics, rect, ButtonState.Checked | ButtonState.Flat | b);
                                }
                                else 
		                {
                                    if (!((MenuItem)(sender)).RadioCheck)
                                        ControlPaint.DrawCheckBox(e.Graphics, rect, ButtonState.Flat |  b);
                                    else
                                        ControlPaint.DrawRadioButton(e.Graphics, rect, ButtonState.Flat |  b);
                                }
                            }

                        }
                    }
                }
                // Dropdown text starts 25 pixels in, clear of the 22-pixel strip and glyph;
                // main-menu text gets 5 pixels of margin.
                if (!ismainmenu)
                    zoneText = new RectangleF(e.Bounds.Left+25, e.Bounds.Top +2 , e.Bounds.Width -1 -25  , e.Bounds.Height -2);
                else
                    zoneText = new RectangleF(e.Bounds.Left+5, e.Bounds.Top +2 , e.Bounds.Width -6   , e.Bounds.Height -2);


		
                // Caption and shortcut share this format. Long text ends in an ellipsis on one
                // line, centred vertically.
                stringFormat = new StringFormat();
                stringFormat.Trimming = StringTrimming.EllipsisCharacter;
                stringFormat.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap;
                stringFormat.LineAlignment = StringAlignment.Center;
                // Show draws '&' mnemonic markers as underlines, which is why MeasureItem removes
                // them before measuring.
                stringFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;
                if (((MenuItem)(sender)).Enabled)
                {
                    e.Graphics.DrawString(((MenuItem)(sender)).Text , CurrentUser.Params.LocalComportement.Theme.ParamsFontMenu, Textbrush, zoneText, stringFormat);
                    // The shortcut is drawn in the same rectangle right-aligned. Alignment is
                    // switched to Far only after the caption is drawn, so the caption stays
                    // left-aligned.
                    if (((MenuItem)(sender)).ShowShortcut && ((Keys)((MenuItem)(sender)).Shortcut != Keys.None))
                    {
                        stringFormat.Alignment = StringAlignment.Far;
                        e.Graphics.DrawString(((MenuItem)(sender)).Shortcut.ToString(), CurrentUser.Params.LocalComportement.Theme.ParamsFontMenu,
                            Textbrush, zoneText, stringFormat);
                    }
		
                }
                else
                {
                    // Disabled captions and shortcuts are drawn in embossed form with
                    // ControlLightLight.
                    ControlPaint.DrawStringDisabled(e.Graphics, ((MenuItem)(sender)).Text, CurrentUser.Params.LocalComportement.Theme.ParamsFontMenu,
                        SystemColors.ControlLightLight, zoneText, stringFormat);
                    if (((MenuItem)(sender)).ShowShortcut && ((Keys)((MenuItem)(sender)).Shortcut != Keys.None))
                    {
                        stringFormat.Alignment = StringAlignment.Far;
                        ControlPaint.DrawStringDisabled(e.Graphics, ((MenuItem)(sender)).Shortcut.ToString(), CurrentUser.Params.LocalComportement.Theme.ParamsFontMenu,
                            SystemColors.ControlLightLight, zoneText, stringFormat);
                    }
                }
            }
            else
            {
                System.Drawing.Drawing2D.LinearGradientBrush L= new System.Drawing.Drawing2D.LinearGradientBrush(e.Bounds, _ColorBar, _ColorFond, 0.0f , false); 
                Pen p = new Pen(L, 2);
                e.Graphics.DrawLine(p, e.Bounds.Left+ 25, e.Bounds.Top+3, e.Bounds.Right, e.Bounds.Top+3);
            }
        }

        /// <summary>
        /// Resize handler subscribed by the main-menu draw. It asks Windows to redraw the form's
        /// menu bar, which re-runs the wrapping layout for the new width.
        /// </summary>
        private void window_Resize(object sender, EventArgs e)
        {
            System.Windows.Forms.Form form=(System.Windows.Forms.Form)sender;

            // The Handle is read only while the form is not disposed.
            if(form!=null && !form.IsDisposed)
            {
                DrawMenuBar(new HandleRef(form, form.Handle));
            }

        }

        /// <summary>
        /// MeasureItem handler for every item added through Add(VMMenuItem); Windows calls it
        /// before DrawItem.
        /// </summary>
        private void menuItem1_MeasureItem(object sender, System.Windows.Forms.MeasureItemEventArgs e)
        {
            // Refreshes the cached colours before each measure, so theme changes appear on the
            // next paint.
            UpdateIU(null);
            Font font = CurrentUser.Params.LocalComportement.Theme.ParamsFontMenu;
            MenuItem itm = (MenuItem)(sender);
            // Only the exact text "-" is measured as a separator, while DrawItem treats any
            // caption beginning with '-' as one.
            if (itm.Text != "-") 
            {
                SizeF size;
                string txt = itm.Text;
                // Removes mnemonic markers the way they render. Example: "Save && Exit" becomes
                // "Save ## Exit", then "Save & Exit"; "&File" becomes "File".
                if (txt.Contains("&&"))
                {
                    txt = txt.Replace("&&", "##");
                    txt = txt.Replace("&", "");
                    txt = txt.Replace("##", "&");
                }
                else txt = txt.Replace("&", "");
                // The shortcut is measured after two spaces so it fits on the same line as the
                // caption.
                if (itm.ShowShortcut && (Keys)itm.Shortcut != Keys.None)
                    size = e.Graphics.MeasureString(txt + "  " + itm.Shortcut.ToString(), font);
                else
                    size = e.Graphics.MeasureString(txt, font);
                // Adds 11 pixels of vertical padding to the font's text height.
                e.ItemHeight =(int) size.Height+11;
                // Main-menu items use the bare text width, and DrawItem's main-menu layout pads
                // them with Espace. Dropdown items add 30 pixels if they have children and 15
                // otherwise.
                if ((itm.Parent is VMainMenu))
                    e.ItemWidth = (int)size.Width;
                else
                {
                    if (itm.MenuItems.Count>0)
                        e.ItemWidth = (int)size.Width+30;
                    else
                        e.ItemWidth = (int)size.Width+15;
                }
            }
            else
            {
                // Separators are 6 pixels high, which leaves room for the line drawn at Top+3.
                e.ItemHeight = 6;
                e.ItemWidth = 0;
            }
        }
        #endregion

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Passes the owner to the base collection and keeps it in _Menu, so the indexer and Count
        /// see the same items that the Add overloads change.
        /// </summary>
        public VMMenuItemCollection(System.Windows.Forms.Menu pmenu):base(pmenu)
        {
            this._Menu = pmenu; 
            components = new System.ComponentModel.Container();
        }
        /// <summary>
        /// Returns null when the owner is not a VMainMenu.
        /// </summary>
        public virtual VMainMenu GetMainMenu()
        {
            return _Menu as VMainMenu;
        }
        /// <summary>
        /// Only this overload wires the owner-draw handlers and sets OwnerDraw; the caption overloads
        /// go through it. Items added through Add(int, VMMenuItem) keep default drawing.
        /// </summary>
        public virtual int Add(VMMenuItem menuItem)
        {
            // Relies on the base Add appending, so the last item is the one just added when the
            // handlers are attached.
            int rep = _Menu.MenuItems.Add(menuItem);
            _Menu.MenuItems[_Menu.MenuItems.Count - 1].DrawItem += new DrawItemEventHandler(menuItem1_DrawItem);
            _Menu.MenuItems[_Menu.MenuItems.Count - 1].MeasureItem += new MeasureItemEventHandler(menuItem1_MeasureItem);
            _Menu.MenuItems[_Menu.MenuItems.Count - 1].OwnerDraw = true;
            return rep;
        }

        public virtual int Add(int index, VMMenuItem item)
        {
            return _Menu.MenuItems.Add(index, item);
        }

        /// <summary>
        /// Creates the item from the caption and sends it through Add(VMMenuItem), so it is
        /// owner-drawn.
        /// </summary>
        public virtual VMMenuItem Add(string caption)
        {
            VMMenuItem item = new VMMenuItem(caption);
            Add(item);
            return item;
        }

        public virtual VMMenuItem Add(string caption, EventHandler onClick)
        {
            VMMenuItem item = new VMMenuItem(caption, onClick);
            Add(item);
            return item;
        }

        /// <summary>
        /// The parent is added and hooked first, then the children are added through
        /// item.MenuItems, not through this method.
        /// </summary>
        public virtual VMMenuItem Add(string caption, VMMenuItem[] Item)
        {
            VMMenuItem item = new VMMenuItem(caption);
            Add(item);
            item.MenuItems.AddRange(Item);
            return item;
        }

        /// <summary>
        /// Returns null when the index is not below Count, or when the item there is not a
        /// VMMenuItem. The main-menu layout loop checks for null.
        /// </summary>
        public VMMenuItem this[int index]
        {
            get
            {
                if (index < Count)
                    return base[index] as VMMenuItem;
                else
                    return null;
            }
        }

        /// <summary>
        /// Each element goes through Add(VMMenuItem), so all get the owner-draw handlers. A null
        /// array throws when enumerated.
        /// </summary>
        public virtual void AddRange(VMMenuItem[] menuItem)
        {
            foreach (VMMenuItem menuItem1 in menuItem)
            {
                Add(menuItem1);
            }
        }

        /// <summary>
        /// Searches the owner menu's items.
        /// </summary>
        public virtual int IndexOf(VMMenuItem value)
        {
            return _Menu.MenuItems.IndexOf(value);
        }

        /// <summary>
        /// Copies the current theme's menu colours and flags into the cached fields. It returns
        /// without changes in design mode or when CurrentUser.Params is null. The argument is not
        /// read.
        /// </summary>
        public void UpdateIU(TemplateObjet.UserConfort UserConfort)
        {
            if (!Params.DesignMode)
                if (CurrentUser.Params != null)
                {
                    Color c = CurrentUser.Params.LocalComportement.Theme.ParamsCouleurTextMenu;
                }
                else
                    return;
            else
                return;

            // Reached only outside design mode with CurrentUser.Params set.
            _ColorText = CurrentUser.Params.LocalComportement.Theme.ParamsCouleurTextMenu;
            _ColorSelect = CurrentUser.Params.LocalComportement.Theme.ParamsCouleurSelecteMenu;
            _ColorFond = CurrentUser.Params.LocalComportement.Theme.ParamsCouleurFondMenu;
            _ColorFond1 = CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond1;
            _ColorFond2 = CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond2;
            _ColorBar = CurrentUser.Params.LocalComportement.Theme.ParamsCouleurBarMenu;
            _PetiteBar = CurrentUser.Params.LocalComportement.Theme.ParamsBar;
            _Degrader = CurrentUser.Params.LocalComportement.Theme.ParamsDegrade;
        }


    }

	/// <summary>
	/// Plain MaskedTextBox subclass with no added behaviour.
	/// </summary>
	public class VMaskedTextBox : System.Windows.Forms.MaskedTextBox
	{
        public VMaskedTextBox()
        {
        }
	}


    /// <summary>
    /// Plain MenuStrip subclass with no added behaviour.
    /// </summary>
    public class VMenuStrip : System.Windows.Forms.MenuStrip
    {
        public VMenuStrip()
        {
        }
    }

    /// <summary>
    /// Plain ToolStripMenuItem subclass with no added behaviour.
    /// </summary>
    public class VToolStripMenuItem : System.Windows.Forms.ToolStripMenuItem
    {
        public VToolStripMenuItem()
        {
        }
    }


    #region public class VMonthCalendar : MonthCalendar
    /// <summary>
    /// MonthCalendar subclass that turns on double-buffered painting.
    /// </summary>
    public class VMonthCalendar : System.Windows.Forms.MonthCalendar
    {
        public VMonthCalendar()
        {
            // AllPaintingInWmPaint with OptimizedDoubleBuffer paints in one buffered pass, which
            // reduces flicker.
            SetStyle( ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true ); 
            InitializeComponent();		
        }
        private void InitializeComponent()
        {}
    }
    #endregion


    /// <summary>
    /// Control subclass, not a NotifyIcon subclass, that only turns on double-buffered painting.
    /// </summary>
    public class VNotifyIcon : System.Windows.Forms.Control
    {
        public VNotifyIcon()
        {
            SetStyle( ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            InitializeComponent();		
        }
        private void InitializeComponent()
        {}
    }


}
