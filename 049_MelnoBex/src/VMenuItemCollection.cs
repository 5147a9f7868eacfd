/*
 * Owner-draws the items of a classic WinForms menu using colours and a font taken from the current
 * user's theme. Items added through the Add overloads get this collection's measure and draw
 * handlers and have OwnerDraw set. The measure handler first refreshes the colour fields from the
 * theme and then sizes the item. The draw handler paints the background, an optional left bar, the
 * selection highlight, an icon or check glyph, and the caption with right-hand text or shortcut.
 * Text beginning with '-' is either a plain separator ("-") or a special multi-line item, which
 * DrawSpecialItem handles in both the measure and the draw pass.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using VisualStyles = System.Windows.Forms.VisualStyles;

using utilitaires;

namespace MelnoBex
{
    /// <summary>
    /// Wraps the given menu's item collection. Add and IndexOf work through menu.MenuItems instead
    /// of base members, and the new indexer hides the base one.
    /// </summary>
    public class VMenuItemCollection : Menu.MenuItemCollection
    {
        #region Déclaration

        /// <summary>
        /// Drawing colours and the left-bar flag start at system colours. IUpdateIU overwrites them
        /// whenever the theme supplies menu colours, and the draw handler reads them as the last
        /// measure pass left them.
        /// </summary>
        private Color _ColorBar = SystemColors.Highlight;
        private Color _ColorText = SystemColors.MenuText;
        private Color _ColorSelect = SystemColors.Highlight;
        private Color _ColorFond1 = SystemColors.Control;
        private Color _ColorFond2 = SystemColors.ControlLightLight;
        private Color _ColorFond = SystemColors.Menu;
        private bool _PetiteBar = true;

        /// <summary>
        /// Visual-style renderers for radio (R) and check box glyphs, each in a checked or
        /// unchecked and a normal or disabled state. They are static, so every collection shares
        /// them, and they are created on the first draw while a theme is active.
        /// </summary>
        internal static System.Windows.Forms.VisualStyles.VisualStyleRenderer _RendererRCheckedNormal;
        internal static System.Windows.Forms.VisualStyles.VisualStyleRenderer _RendererRUncheckedNormal;
        internal static System.Windows.Forms.VisualStyles.VisualStyleRenderer _RendererRCheckedDisabled;
        internal static System.Windows.Forms.VisualStyles.VisualStyleRenderer _RendererRUncheckedDisabled;
        internal static System.Windows.Forms.VisualStyles.VisualStyleRenderer _RendererCheckedNormal;
        internal static System.Windows.Forms.VisualStyles.VisualStyleRenderer _RendererUncheckedNormal;
        internal static System.Windows.Forms.VisualStyles.VisualStyleRenderer _RendererCheckedDisabled;
        internal static System.Windows.Forms.VisualStyles.VisualStyleRenderer _RendererUncheckedDisabled;

        /// <summary>
        /// Menu whose MenuItems collection Add and IndexOf work through.
        /// </summary>
        private Menu menu = null;
        private System.ComponentModel.Container components = null;
        #endregion

        #region Constructeur
        public VMenuItemCollection(Menu pmenu )
           : base(pmenu)
        {
            menu = pmenu;
            components = new System.ComponentModel.Container();
        }
        #endregion

        #region Fonctions

        /// <summary>
        /// Returns null when the owning menu is not a VMainMenu.
        /// </summary>
        public virtual VMainMenu GetMainMenu()
        {
            return this.menu as VMainMenu;
        }
        /// <summary>
        /// Adds the item through the owning menu's MenuItems and subscribes this collection's
        /// measure and draw handlers. It then sets OwnerDraw so those handlers are called, and
        /// returns the index given by MenuItems.Add.
        /// </summary>
        public virtual int Add(VMenuItem menuItem)
        {
            int Retour = menu.MenuItems.Add(menuItem);
            menuItem.DrawItem += new DrawItemEventHandler(this.menuItem1_DrawItem);
            menuItem.MeasureItem += new MeasureItemEventHandler(this.menuItem1_MeasureItem);
            menuItem.OwnerDraw = true;
            return Retour;
        }

        /// <summary>
        /// Appends the item and then moves it by setting Index, so the returned value is the append
        /// position, not index. For example, with three items present, Add(0, x) returns 3 while x
        /// ends at position 0.
        /// </summary>
        public virtual int Add(int index, VMenuItem item)
        {
            int Retour = Add(item);
            item.Index = index;
            return Retour;
        }

        /// <summary>
        /// These overloads make a VMenuItem and add it through Add(VMenuItem), so it is owner-drawn.
        /// </summary>
        public virtual VMenuItem Add(string caption)
        {
            VMenuItem item = new VMenuItem(caption);
            Add(item);
            return item;
        }

        /// <summary>
        /// Surcharge permettant d'apeller facilement l'évènement Click
        /// </summary>
        /// <param name="caption">Texte de l'item</param>
        /// <param name="onClick">Methode apelée</param>
        public virtual VMenuItem Add(string caption, System.EventHandler onClick)
        {
            VMenuItem item = new VMenuItem(caption, onClick);
            Add(item);
            return item;
        }

        /// <summary>
        /// Only the parent item is added through this collection. The child items go through the
        /// parent's own MenuItems.AddRange, so this collection subscribes no handlers on them.
        /// </summary>
        public virtual VMenuItem Add(string caption, VMenuItem[] Item)
        {
            VMenuItem item = new VMenuItem(caption);
            Add(item);
            item.MenuItems.AddRange(Item);
            return item;
        }

        /// <summary>
        /// Hides the base indexer; the as cast yields null for an entry that is not a VMenuItem.
        /// </summary>
        public new VMenuItem this[int index]
        {
            get
            {
                return base[index] as VMenuItem;
            }
        }

        /// <summary>
        /// Each item goes through Add(VMenuItem), so each is wired for owner drawing; a null array
        /// throws when enumerated.
        /// </summary>
        public virtual void AddRange(VMenuItem[] menuItem)
        {
            foreach (VMenuItem mnuItem in menuItem)
            {
                this.Add(mnuItem);
            }
        }

        public virtual int IndexOf(VMenuItem value)
        {
            return this.menu.MenuItems.IndexOf(value);
        }
        #endregion

        /// <summary>
        /// Copies the menu colours and the bar flag from the current user's theme into the fields.
        /// Nothing changes in design mode, when the user has no params, or when the theme's menu
        /// text colour is null; in those cases the fields keep their earlier values.
        /// </summary>
        private void IUpdateIU()
        {
            if ((!Parametre.Params.DesignMode) && (Parametre.CurrentUser.Params != null))
                if (Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurTextMenu != null) { } else return;
            else return;

            _ColorText = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurTextMenu;
            _ColorSelect = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurSelecteMenu;
            _ColorFond = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurFondMenu;
            _ColorFond1 = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond1;
            _ColorFond2 = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond2;
            _ColorBar = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurBarMenu;
            _PetiteBar = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsBar;
        }

        /// <summary>
        /// Measures an item whose text begins with '-', and also paints it when given
        /// DrawItemEventArgs. The first character is dropped, each leading '^' adds 4 px of margin,
        /// and '|' splits the text into lines. '¨' splits each line into pieces that alternate
        /// between bold and regular. Returns the widest line as the width, and a height of 2 plus
        /// each line's height plus 2, plus a final 4. Any other argument type returns a zero size.
        /// </summary>
        private SizeF DrawSpecialItem(MenuItem sender, object param)
        {
            bool Draw = false;
            SizeF TextSize = new SizeF(0, 0);
            RectangleF zone = new RectangleF();
            StringFormat stringFormatLeft = new StringFormat();
            stringFormatLeft.Trimming = StringTrimming.EllipsisCharacter;
            stringFormatLeft.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap;
            stringFormatLeft.LineAlignment = StringAlignment.Center;
            Brush sSTextBrush = new SolidBrush(_ColorFond2);
            Graphics g;
            System.Drawing.Font fontreg;
            System.Drawing.Font fontreg2 = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontMenu;

            // font1 is the 95% bold font for pieces prefixed with '`', font2 is the full-size bold
            // font, and fontreg2 is the regular theme font.
            Font font1 = new Font(fontreg2.FontFamily, (float)fontreg2.Size * 0.95f, FontStyle.Bold);
            Font font2 = new Font(fontreg2, FontStyle.Bold);
            if (param is DrawItemEventArgs)
            {
                DrawItemEventArgs e = (DrawItemEventArgs)param;
                g = e.Graphics;
                Draw = true;
                zone = e.Bounds;
                // In draw mode the whole bounds are filled with the bar colour and the text is
                // laid out inside a 2 px inset. In measure mode zone stays empty and nothing is
                // painted.
                g.FillRectangle(new SolidBrush(_ColorBar), zone);
                zone.X += 2;
                zone.Y += 2;
                zone.Width -= 4;
                zone.Height -= 4;
            }
            else if (param is MeasureItemEventArgs)
            {
                MeasureItemEventArgs e = (MeasureItemEventArgs)param;
                g = e.Graphics;
            }
            else return TextSize;
            // Heights accumulate from a 2 px top pad.
            TextSize.Height += 2;

            int Marge = 0;
            // Callers pass only text starting with '-', so there is always a first character to
            // drop. For example, "-^^Nom¨ valeur" leaves Marge at 8 and s at "Nom¨ valeur".
            string s = sender.Text.Substring(1, sender.Text.Length - 1);
            for (; s.Length > 0; s = s.Substring(1, s.Length - 1))
            {
                if (s[0] == '^') { Marge += 4; }
                else break;
            }
            foreach (string subtexte in s.Split('|'))
            {
                // A line's height is measured from the whole line in the bold font, whatever fonts
                // its pieces use; its width is rebuilt piece by piece.
                SizeF current = g.MeasureString(subtexte, font2);
                current.Width = 0;
                bool first = true;
                foreach (string morceau in subtexte.Split('¨'))
                {
                    string ecrit = morceau;
                    // Pieces at even positions (0, 2, ...) use the bold style and odd ones use the
                    // regular theme font. first toggles after every piece, empty ones included, so
                    // an empty piece still shifts the alternation.
                    if (first)
                    {
                        fontreg = font2;
                        if (ecrit.Length > 0)
                            if (ecrit[0] == '`')
                            {
                                ecrit = ecrit.Substring(1);
                                fontreg = font1;
                            }
                    }
                    else
                    {
                        fontreg = fontreg2;
                    }

                    if (ecrit != "")
                    {
                        if (Draw)
                        {
                            // Each piece starts where the earlier pieces ended, plus the margin.
                            // The rectangle narrows by the same amount so that trimming stops at
                            // the right edge.
                            g.DrawString(ecrit, fontreg, sSTextBrush,
                                         new RectangleF(zone.Left + current.Width + Marge,
                                                        zone.Top + TextSize.Height,
                                                        zone.Width - current.Width - Marge,
                                                        current.Height),
                                          stringFormatLeft);

                        }
                        // The margin is added once per non-empty piece. For "Nom¨ valeur" with
                        // Marge 8, "Nom" starts at 8 and " valeur" at width(Nom) + 16.
                        current.Width += Drawsplus.MeasureDisplayStringWidth(g, ecrit, fontreg) + Marge;
                    }
                    first = !first;
                }
                // Keeps the widest line so far and moves down by this line's height plus a 2 px
                // gap.
                if (current.Width > TextSize.Width) TextSize.Width = current.Width;
                TextSize.Height += current.Height + 2;
            }
            TextSize.Height += 4;
            return TextSize;
        }

        /// <summary>
        /// Paints one owner-drawn item. It draws the background and optional left bar, then the
        /// selection highlight. Ordinary items then get an icon or check glyph and text; items
        /// whose text starts with '-' get a separator line or go to DrawSpecialItem.
        /// </summary>
        private void menuItem1_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
        {
            // The renderers are created once and kept in the static fields; they are used below
            // only while the theme is active.
            if (ThemeRoutines.IsThemeActive() == 1)
            {
                if (_RendererRCheckedNormal == null) _RendererRCheckedNormal = new VisualStyles.VisualStyleRenderer(VisualStyles.VisualStyleElement.Button.RadioButton.CheckedNormal);
                if (_RendererRUncheckedNormal == null) _RendererRUncheckedNormal = new VisualStyles.VisualStyleRenderer(VisualStyles.VisualStyleElement.Button.RadioButton.UncheckedNormal);
                if (_RendererRCheckedDisabled == null) _RendererRCheckedDisabled = new VisualStyles.VisualStyleRenderer(VisualStyles.VisualStyleElement.Button.RadioButton.CheckedDisabled);
                if (_RendererRUncheckedDisabled == null) _RendererRUncheckedDisabled = new VisualStyles.VisualStyleRenderer(VisualStyles.VisualStyleElement.Button.RadioButton.UncheckedDisabled);

                if (_RendererCheckedNormal == null) _RendererCheckedNormal = new VisualStyles.VisualStyleRenderer(VisualStyles.VisualStyleElement.Button.CheckBox.CheckedNormal);
                if (_RendererUncheckedNormal == null) _RendererUncheckedNormal = new VisualStyles.VisualStyleRenderer(VisualStyles.VisualStyleElement.Button.CheckBox.UncheckedNormal);
                if (_RendererCheckedDisabled == null) _RendererCheckedDisabled = new VisualStyles.VisualStyleRenderer(VisualStyles.VisualStyleElement.Button.CheckBox.CheckedDisabled);
                if (_RendererUncheckedDisabled == null) _RendererUncheckedDisabled = new VisualStyles.VisualStyleRenderer(VisualStyles.VisualStyleElement.Button.CheckBox.UncheckedDisabled);
            }
            bool Draw = true;
            // Draw is false for any text beginning with '-', which covers both the plain separator
            // "-" and special items.
            if (((MenuItem)sender).Text.Length > 0)
                if (((MenuItem)sender).Text.Substring(0, 1) == "-") Draw = false;

            SolidBrush sSBSB;
            SolidBrush sSTextBrush = new SolidBrush(_ColorText);
            // The item background is filled with the menu colour on top of the default background.
            // When _PetiteBar is set, a 22 px bar-coloured strip runs down the left edge behind
            // icons.
            e.DrawBackground();

            sSBSB = new SolidBrush(_ColorFond);
            e.Graphics.FillRectangle(sSBSB, e.Bounds);

            if (_PetiteBar)
            {
                SolidBrush sSBSB1 = new SolidBrush(_ColorBar);
                e.Graphics.FillRectangle(sSBSB1, e.Bounds.Left, e.Bounds.Top, 22, e.Bounds.Height);
            }

            // The selection highlight is drawn only for ordinary items, so separators and special
            // items look the same when selected.
            if (((e.State & System.Windows.Forms.DrawItemState.Selected) != 0) & Draw)
            {
                Color Color1;
                Color Colorout;
                // The selection colour, plus the two colours ColorCalcul returns from it, are
                // passed to DrawMenu to paint the highlight over the bounds.
                Drawsplus.ColorCalcul(_ColorSelect, out Color1, out Colorout, false);
                Drawsplus.DrawMenu(e.Graphics, _ColorSelect, Color1, Colorout, e.Bounds);
            }
            if (Draw)
            {
                // Images are looked for in this order: an in-range IndexIcon into the context
                // menu's IconMenu list, then an Image already set, then a named image from the
                // icon pack. When IconMenu is set and IndexIcon is non-negative, the first branch
                // is taken even if the index is out of range. In that case the image is left
                // unchanged and the icon pack is not tried.
                if (((VMenuItem)sender).GetContextMenu().IconMenu != null && ((VMenuItem)sender).IndexIcon >= 0)
                {
                    if (((VMenuItem)sender).IndexIcon < ((VMenuItem)sender).GetContextMenu().IconMenu.Images.Count)
                    {
                        ((VMenuItem)sender).Image = (Bitmap)((VMenuItem)sender).GetContextMenu().IconMenu.Images[((VMenuItem)sender).IndexIcon];
                    }
                }
                else if (((VMenuItem)sender).Image != null)
                {
                    ((VMenuItem)sender).Image = (Bitmap)((VMenuItem)sender).Image;
                }
                else if (((VMenuItem)sender).ImageFromIconPack != null)
                {
                    // A blank name is skipped. A name that loads nothing is cleared so that later
                    // paints do not look it up again.
                    if (((VMenuItem)sender).ImageFromIconPack.Trim() != "")
                    {
                        ((VMenuItem)sender).Image = (Bitmap)LoadResources.LoadPack.Images(((VMenuItem)sender).ImageFromIconPack);
                        if (((VMenuItem)sender).Image == null)
                        {
                            ((VMenuItem)sender).ImageFromIconPack = "";
                        }
                    }
                }
                // Text starts 25 px in, past the 22 px bar. The zone also loses 2 px at the top, 2
                // px of height and 1 px on the right.
                RectangleF zone = new RectangleF(e.Bounds.Left + 25, e.Bounds.Top + 2, e.Bounds.Width - 1 - 25, e.Bounds.Height - 2);
                StringFormat stringFormatLeft = new StringFormat();
                stringFormatLeft.Trimming = StringTrimming.EllipsisCharacter;
                stringFormatLeft.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap;
                stringFormatLeft.LineAlignment = StringAlignment.Center;
                // Show renders an ampersand prefix as an underlined access key.
                stringFormatLeft.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;

                if (((VMenuItem)sender).Image != null)
                {
                    System.Drawing.Image img = ((VMenuItem)sender).Image;

                    // The icon square is the bounds height minus 6, placed 3 px from the left and
                    // top, and rc crops a square of that size from the image centre. For example,
                    // a 16x16 image in a 24 px high item gives a target of 18 and an rc of (-1,
                    // -1, 18, 18). The three points are the target's upper-left, upper-right and
                    // lower-left corners, as DrawImage with a point array expects.
                    Rectangle rect = new Rectangle();
                    Rectangle rc;
                    System.Drawing.Imaging.ImageAttributes Atrib = new System.Drawing.Imaging.ImageAttributes();
                    Point[] Points = new Point[3];
                    // Unselected or disabled items draw the icon once, greyed through
                    // CalculDisable when the item is disabled.
                    if ((e.State & System.Windows.Forms.DrawItemState.Selected) == 0 || !((MenuItem)sender).Enabled)
                    {
                        rect.X = e.Bounds.Left + 3;
                        rect.Y = e.Bounds.Top + 3;
                        rect.Width = e.Bounds.Height - 6;
                        rect.Height = e.Bounds.Height - 6;
                        rc = new Rectangle((img.Width - rect.Height) / 2, (img.Height - rect.Height) / 2, rect.Height, rect.Height);
                        Points[0].X = rect.X;
                        Points[0].Y = rect.Y;
                        Points[1].X = rect.X + rect.Width;
                        Points[1].Y = rect.Y;
                        Points[2].X = rect.X;
                        Points[2].Y = rect.Y + rect.Height;
                        if (!((MenuItem)sender).Enabled)
                        {
                            Drawsplus.CalculDisable(ref Atrib, SystemColors.GrayText);
                        }
                        e.Graphics.DrawImage(img, Points, rc, GraphicsUnit.Pixel, Atrib);
                    }
                    else
                    {
                        // Selected enabled items first draw a black-tinted copy at offset 3. Then,
                        // with the colour matrix cleared, the normal image is drawn at offset 2,
                        // one pixel up and left, so the icon appears raised above a shadow.
                        rect.X = e.Bounds.Left + 3;
                        rect.Y = e.Bounds.Top + 3;
                        rect.Width = e.Bounds.Height - 6;
                        rect.Height = e.Bounds.Height - 6;
                        rc = new Rectangle((img.Width - rect.Height) / 2, (img.Height - rect.Height) / 2, rect.Height, rect.Height);
                        Drawsplus.CalculDisable(ref Atrib, Color.Black);
                        Points[0].X = rect.X;
                        Points[0].Y = rect.Y;
                        Points[1].X = rect.X + rect.Width;
                        Points[1].Y = rect.Y;
                        Points[2].X = rect.X;
                        Points[2].Y = rect.Y + rect.Height;
                        e.Graphics.DrawImage(img, Points, rc, GraphicsUnit.Pixel, Atrib);
                        Atrib.ClearColorMatrix();

                        // rect keeps its width and height, so only the position of the second draw
                        // changes.
                        rect.X = e.Bounds.Left + 2;
                        rect.Y = e.Bounds.Top + 2;
                        rc = new Rectangle((img.Width - rect.Height) / 2, (img.Height - rect.Height) / 2, rect.Height, rect.Height);
                        Points[0].X = rect.X;
                        Points[0].Y = rect.Y;
                        Points[1].X = rect.X + rect.Width;
                        Points[1].Y = rect.Y;
                        Points[2].X = rect.X;
                        Points[2].Y = rect.Y + rect.Height;
                        e.Graphics.DrawImage(img, Points, rc, GraphicsUnit.Pixel, Atrib);
                    }
                }
                else if (((VMenuItem)sender).ActiveChecked)
                {

                    // Check glyphs are drawn only when the item has no image. The box sits 1 px
                    // from the left and 3 px from the top and is sized like the icon square.
                    Rectangle rect = new Rectangle();

                    rect.X = e.Bounds.Left + 1;
                    rect.Y = e.Bounds.Top + 3;
                    rect.Width = e.Bounds.Height - 6;
                    rect.Height = e.Bounds.Height - 6;
                    // With visual styles on, the renderer is picked from the eight shared ones
                    // according to RadioCheck, Enabled and Checked. If that renderer was never
                    // created, no glyph is drawn.
                    if (ThemeRoutines.IsThemeActive() == 1)
                    {
                        VisualStyles.VisualStyleRenderer RendererP = null;
                        if (((MenuItem)sender).RadioCheck)
                        {
                            if (((MenuItem)sender).Enabled)
                            {
                                try
                                {
                                    if (((MenuItem)sender).Checked)
                                    {
                                        RendererP = _RendererRCheckedNormal;
                                    }
                                    else
                                    {
                                        RendererP = _RendererRUncheckedNormal;
                                    }
                                }
                                catch { }
                            }
                            else
                            {
                                try
                                {
                                    if (((MenuItem)sender).Checked)
                                    {
                                        RendererP = _RendererRCheckedDisabled;
                                    }
                                    else
                                    {
                                        RendererP = _RendererRUncheckedDisabled;
                                    }
                                }
                                catch { }
                            }
                        }
                        else
                        {
                            if (((MenuItem)sender).Enabled)
                            {
                                try
                                {
                                    if (((MenuItem)sender).Checked)
                                    {
                                        RendererP = _RendererCheckedNormal;
                                    }
                                    else
                                    {
                                        RendererP = _RendererUncheckedNormal;
                                    }
                                }
                                catch { }
                            }
                            else
                            {
                                try
                                {
                                    if (((MenuItem)sender).Checked)
                                    {
                                        RendererP = _RendererCheckedDisabled;
                                    }
                                    else
                                    {
                                        RendererP = _RendererUncheckedDisabled;
                                    }
                                }
                                catch { }
                            }
                        }
                        if (RendererP != null) RendererP.DrawBackground(e.Graphics, rect);
                    }
                    else
                    {
                        // Without visual styles, ControlPaint draws a flat glyph: Inactive for
                        // disabled items, with Checked added when the item is checked.
                        ButtonState b;
                        if (((MenuItem)sender).Enabled) b = ButtonState.Normal; else b = ButtonState.Inactive;
                        if (((MenuItem)sender).Checked)
                        {
                            if (!((MenuItem)sender).RadioCheck) ControlPaint.DrawCheckBox(e.Graphics, rect, ButtonState.Checked | ButtonState.Flat | b);
                            else ControlPaint.DrawRadioButton(e.Graphics, rect, ButtonState.Checked | ButtonState.Flat | b);
                        }
                        else
                        {
                            if (!((MenuItem)sender).RadioCheck) ControlPaint.DrawCheckBox(e.Graphics, rect, ButtonState.Flat | b);
                            else ControlPaint.DrawRadioButton(e.Graphics, rect, ButtonState.Flat | b);
                        }
                    }
                }
                // The caption is drawn first with the default near alignment. The format is then
                // switched to far, so RightText, or otherwise the shortcut, lands at the right of
                // the same zone; RightText takes precedence over the shortcut.
                if (((MenuItem)sender).Enabled)
                {
                    e.Graphics.DrawString(((MenuItem)sender).Text, Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontMenu, sSTextBrush, zone, stringFormatLeft);
                    if (((VMenuItem)sender).RightText != string.Empty)
                    {
                        stringFormatLeft.Alignment = StringAlignment.Far;
                        e.Graphics.DrawString(((VMenuItem)sender).RightText, Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontMenu, sSTextBrush, zone, stringFormatLeft);
                    }
                    else if (((MenuItem)sender).ShowShortcut && ((MenuItem)sender).Shortcut != Shortcut.None)
                    {
                        stringFormatLeft.Alignment = StringAlignment.Far;
                        // Shortcut.ToString() gives the enum member name, for example CtrlS.
                        e.Graphics.DrawString(((MenuItem)sender).Shortcut.ToString(), Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontMenu, sSTextBrush, zone, stringFormatLeft);
                    }
                }
                else
                {
                    // Disabled items are drawn in GrayText through DrawStringDisabled. The caption
                    // uses the theme font while the right-hand text uses e.Font.
                    ControlPaint.DrawStringDisabled(e.Graphics, ((MenuItem)sender).Text, Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontMenu, SystemColors.GrayText, zone, stringFormatLeft);
                    if (((VMenuItem)sender).RightText != string.Empty)
                    {
                        stringFormatLeft.Alignment = StringAlignment.Far;
                        ControlPaint.DrawStringDisabled(e.Graphics, ((VMenuItem)sender).RightText, e.Font, SystemColors.GrayText, zone, stringFormatLeft);
                    }
                    else if (((MenuItem)sender).ShowShortcut && ((MenuItem)sender).Shortcut != Shortcut.None)
                    {
                        stringFormatLeft.Alignment = StringAlignment.Far;
                        ControlPaint.DrawStringDisabled(e.Graphics, ((MenuItem)sender).Shortcut.ToString(), e.Font, SystemColors.GrayText, zone, stringFormatLeft);
                    }
                }
            }
            else
            {
                // Text that is exactly "-" is a separator: a 2 px line, 3 px above the bottom,
                // running from left + 25 to the right edge and shaded horizontally from the bar
                // colour to the menu colour. Other '-' texts go to DrawSpecialItem, and its
                // returned size is not used here.
                if (((MenuItem)sender).Text == "-")
                {
                    LinearGradientBrush linearBrush = new LinearGradientBrush(e.Bounds, _ColorBar, _ColorFond, 0, false);
                    Pen Crayon = new Pen(linearBrush, 2);
                    e.Graphics.DrawLine(Crayon, e.Bounds.Left + 25, e.Bounds.Bottom - 3, e.Bounds.Right, e.Bounds.Bottom - 3);
                }
                else DrawSpecialItem((MenuItem)sender, e);
            }
        }

        /// <summary>
        /// Sizes one item. IUpdateIU runs first so that the colour fields read by the draw handler
        /// follow the current theme.
        /// </summary>
        private void menuItem1_MeasureItem(object sender, System.Windows.Forms.MeasureItemEventArgs e)
        {
            IUpdateIU();
            VMenuItem menu = (VMenuItem)sender;
            System.Drawing.Font Font = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontMenu;

            if (menu.Text != "-")
            {
                bool Draw = true;
                if (menu.Text.Length > 0)
                    if (menu.Text.Substring(0, 1) == "-") Draw = false;

                if (Draw)
                {
                    SizeF Textsize;
                    // Two spaces separate the caption from the right text or shortcut in the
                    // measured width. The final size adds 8 px of height and 15 px of width, so a
                    // 60 x 15 measurement yields 75 x 23.
                    if (menu.RightText != string.Empty) Textsize = e.Graphics.MeasureString(menu.Text + "  " + menu.RightText, Font);
                    else if (menu.ShowShortcut && menu.Shortcut != Shortcut.None) Textsize = e.Graphics.MeasureString(menu.Text + "  " + menu.Shortcut.ToString(), Font);
                    else Textsize = e.Graphics.MeasureString(menu.Text, Font);
                    e.ItemHeight = (int)Textsize.Height + 8;
                    e.ItemWidth = (int)Textsize.Width + 15;
                }
                else
                {
                    // Special items take the size DrawSpecialItem computes without drawing,
                    // truncated to whole pixels.
                    SizeF Textsize = DrawSpecialItem(menu, e);
                    e.ItemHeight = (int)Textsize.Height;
                    e.ItemWidth = (int)Textsize.Width;
                }
            }
            else
            {
                // A plain separator is 6 px high and asks for no width.
                e.ItemHeight = 6;
                e.ItemWidth = 0;
            }
        }
    }

    /// <summary>
    /// Adds no members to ContextMenuStrip.
    /// </summary>
    public class VContextMenuStrip : ContextMenuStrip { }
}
