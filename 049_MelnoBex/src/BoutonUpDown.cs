/*
 * Draws a single arrow button (up, down, left or right) whose look follows its state: disabled,
 * pressed, hovered or normal. The four mouse handlers set two flags and call Invalidate. OnPaint
 * then folds Enabled and those flags into one state number, and that number picks what to draw.
 * When ThemeRoutines.IsThemeActive returns 1, the arrow comes from one of sixteen static
 * VisualStyleRenderer objects that all instances share and that are built on the first themed
 * paint. Otherwise ControlPaint.DrawScrollButton draws a classic scroll button. PerformClick lets
 * other code raise Click as if the button had been clicked.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms.VisualStyles;
using System.ComponentModel.Design;

using utilitaires;

namespace MelnoBex
{
    public class BoutonUpDown : UserControl
    {
        /// <summary>
        /// True between MouseEnter and MouseLeave. OnPaint uses it for the hot look only when the
        /// button is enabled and not pressed.
        /// </summary>
        private bool BMouseEnter = false;
        /// <summary>
        /// Set by a left-button MouseDown and cleared by any MouseUp. It is internal, so other code
        /// in the assembly can read or reset it, and it outranks hover when OnPaint picks the
        /// state.
        /// </summary>
        internal bool BMousePress = false;

        private ThemeRoutines.SPNP type = global::utilitaires.ThemeRoutines.SPNP.Up;
        /// <summary>
        /// Arrow direction. Setting it calls Invalidate so the new arrow is painted at once; the
        /// designer treats Up as the default.
        /// </summary>
        [Description("Sens de la flèche"), Category("Apparence"), Browsable(true), DefaultValue(ThemeRoutines.SPNP.Up)]
        public ThemeRoutines.SPNP Type
        {
            get { return type; }
            set { type = value; Invalidate(); }
        }

        //mouvement theme normaux
        static VisualStyleRenderer _RendererUpNormal;
        /// <summary>
        /// With _RendererUpNormal, there is one renderer per vertical direction and state. They are
        /// static, so every BoutonUpDown shares them, and they stay null until OnPaint first runs
        /// with a theme active.
        /// </summary>
        static VisualStyleRenderer _RendererUpDisabled;
        static VisualStyleRenderer _RendererUpHot;
        static VisualStyleRenderer _RendererUpPressed;
        static VisualStyleRenderer _RendererDownNormal;
        static VisualStyleRenderer _RendererDownDisabled;
        static VisualStyleRenderer _RendererDownHot;
        static VisualStyleRenderer _RendererDownPressed;
        //mouvement theme horizontaux
        static VisualStyleRenderer _RendererUpHorizontalNormal;
        /// <summary>
        /// The horizontal set serves the Right and Left directions in OnPaint.
        /// </summary>
        static VisualStyleRenderer _RendererUpHorizontalDisabled;
        static VisualStyleRenderer _RendererUpHorizontalHot;
        static VisualStyleRenderer _RendererUpHorizontalPressed;
        static VisualStyleRenderer _RendererDownHorizontalNormal;
        static VisualStyleRenderer _RendererDownHorizontalDisabled;
        static VisualStyleRenderer _RendererDownHorizontalHot;
        static VisualStyleRenderer _RendererDownHorizontalPressed;

        public BoutonUpDown()
        {
            // UserPaint with AllPaintingInWmPaint routes all drawing, background included, through
            // OnPaint. The double-buffer flags render off screen first, so a state change repaints
            // without flicker.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);

            // Each handler only updates a flag and invalidates; the drawing itself always happens
            // in OnPaint.
            this.MouseDown += new MouseEventHandler(BoutonUpDown_MouseDown);
            this.MouseEnter += new EventHandler(BoutonUpDown_MouseEnter);
            this.MouseLeave += new EventHandler(BoutonUpDown_MouseLeave);
            this.MouseUp += new MouseEventHandler(BoutonUpDown_MouseUp);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            if (ThemeRoutines.IsThemeActive() == 1)
            {
                // _RendererUpNormal marks the whole set: all sixteen renderers are created
                // together, so one null check decides whether they still need building. They are
                // built only while a theme is active.
                if (_RendererUpNormal == null)
                {
                    _RendererUpNormal = new VisualStyleRenderer(VisualStyleElement.Spin.Up.Normal);
                    _RendererUpDisabled = new VisualStyleRenderer(VisualStyleElement.Spin.Up.Disabled);
                    _RendererUpHot = new VisualStyleRenderer(VisualStyleElement.Spin.Up.Hot);
                    _RendererUpPressed = new VisualStyleRenderer(VisualStyleElement.Spin.Up.Pressed);
                    _RendererDownNormal = new VisualStyleRenderer(VisualStyleElement.Spin.Down.Normal);
                    _RendererDownDisabled = new VisualStyleRenderer(VisualStyleElement.Spin.Down.Disabled);
                    _RendererDownHot = new VisualStyleRenderer(VisualStyleElement.Spin.Down.Hot);
                    _RendererDownPressed = new VisualStyleRenderer(VisualStyleElement.Spin.Down.Pressed);

                    _RendererUpHorizontalNormal = new VisualStyleRenderer(VisualStyleElement.Spin.UpHorizontal.Normal);
                    _RendererUpHorizontalDisabled = new VisualStyleRenderer(VisualStyleElement.Spin.UpHorizontal.Disabled);
                    _RendererUpHorizontalHot = new VisualStyleRenderer(VisualStyleElement.Spin.UpHorizontal.Hot);
                    _RendererUpHorizontalPressed = new VisualStyleRenderer(VisualStyleElement.Spin.UpHorizontal.Pressed);
                    _RendererDownHorizontalNormal = new VisualStyleRenderer(VisualStyleElement.Spin.DownHorizontal.Normal);
                    _RendererDownHorizontalDisabled = new VisualStyleRenderer(VisualStyleElement.Spin.DownHorizontal.Disabled);
                    _RendererDownHorizontalHot = new VisualStyleRenderer(VisualStyleElement.Spin.DownHorizontal.Hot);
                    _RendererDownHorizontalPressed = new VisualStyleRenderer(VisualStyleElement.Spin.DownHorizontal.Pressed);
                }
            }

            // Folds the state into one number: 4 disabled, 3 pressed, 2 hovered, 1 normal. The
            // checks run in that order, so an enabled button that is both hovered and pressed gets
            // 3, and a disabled button gets 4 whatever the flags say.
            int etat = 1;
            if (this.Enabled == false)
            {
                etat = 4;
            }
            else
            {
                if (BMousePress == true)
                {
                    etat = 3;
                }
                else
                {
                    if (BMouseEnter == true)
                    {
                        etat = 2;
                    }
                    else
                    {
                        // Focus leaves the state at 1, so a focused button is drawn the same as a
                        // normal one.
                        if (this.Focused == true)
                            etat = 1;
                    }
                }
            }

            // The theme is checked again here, so the renderer set is used only while the theme is
            // active at this paint.
            if (ThemeRoutines.IsThemeActive() == 1)
            {
                VisualStyleRenderer renderer = null;
                // vRect covers the whole DisplayRectangle. It is wrapped in RECT and turned back
                // into a Rectangle for DrawBackground, and each direction branch sets it to the
                // same area.
                RECT vRect = new RECT(new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, this.DisplayRectangle.Width, this.DisplayRectangle.Height));

                // Each direction branch maps the state number to its own renderer. For example,
                // Down with state 2 picks _RendererDownHot.
                if (type == ThemeRoutines.SPNP.Up)
                {
                    vRect = new RECT(new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, this.DisplayRectangle.Width, this.DisplayRectangle.Height));
                    switch (etat)
                    {
                        case 1:
                            renderer = _RendererUpNormal;
                            break;
                        case 4:
                            renderer = _RendererUpDisabled;
                            break;
                        case 2:
                            renderer = _RendererUpHot;
                            break;
                        case 3:
                            renderer = _RendererUpPressed;
                            break;
                    }
                }
                else
                    if (type == ThemeRoutines.SPNP.Down)
                    {
                        vRect = new RECT(new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, this.DisplayRectangle.Width, this.DisplayRectangle.Height));
                        switch (etat)
                        {
                            case 1:
                                renderer = _RendererDownNormal;
                                break;
                            case 4:
                                renderer = _RendererDownDisabled;
                                break;
                            case 2:
                                renderer = _RendererDownHot;
                                break;
                            case 3:
                                renderer = _RendererDownPressed;
                                break;
                        }
                    }
                    else
                        if (type == global::utilitaires.ThemeRoutines.SPNP.Right)
                        {
                            vRect = new RECT(new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, this.DisplayRectangle.Width, this.DisplayRectangle.Height));
                            switch (etat)
                            {
                                case 1:
                                    renderer = _RendererUpHorizontalNormal;
                                    break;
                                case 4:
                                    renderer = _RendererUpHorizontalDisabled;
                                    break;
                                case 2:
                                    renderer = _RendererUpHorizontalHot;
                                    break;
                                case 3:
                                    renderer = _RendererUpHorizontalPressed;
                                    break;
                            }
                        }
                        else
                            if (type == global::utilitaires.ThemeRoutines.SPNP.Left)
                            {
                                vRect = new RECT(new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, this.DisplayRectangle.Width, this.DisplayRectangle.Height));
                                switch (etat)
                                {
                                    case 1:
                                        renderer = _RendererDownHorizontalNormal;
                                        break;
                                    case 4:
                                        renderer = _RendererDownHorizontalDisabled;
                                        break;
                                    case 2:
                                        renderer = _RendererDownHorizontalHot;
                                        break;
                                    case 3:
                                        renderer = _RendererDownHorizontalPressed;
                                        break;
                                }
                            }
                // renderer is assigned only inside the four direction branches, so this call needs
                // type to be Up, Down, Right or Left.
                renderer.DrawBackground(pe.Graphics, vRect.ToRectangle());
            }
            else
            {
                // Classic drawing has no hot look: states 1 and 2 both draw as Normal, 4 as
                // Inactive and 3 as Pushed.
                ButtonState t = ButtonState.Normal;
                switch (etat)
                {
                    case 4:
                        t = ButtonState.Inactive;
                        break;
                    case 3:
                        t = ButtonState.Pushed;
                        break;
                }
                // In classic drawing, Left and Right map to the scroll button of the same name.
                ScrollButton u = ScrollButton.Down;
                switch (type)
                {
                    case ThemeRoutines.SPNP.Up:
                        u = ScrollButton.Up;
                        break;
                    case ThemeRoutines.SPNP.Down:
                        u = ScrollButton.Down;
                        break;
                    case global::utilitaires.ThemeRoutines.SPNP.Left:
                        u = ScrollButton.Left;
                        break;
                    case global::utilitaires.ThemeRoutines.SPNP.Right:
                        u = ScrollButton.Right;
                        break;
                }
                ControlPaint.DrawScrollButton(pe.Graphics, this.DisplayRectangle, u, t);
            }
        }

        /// <summary>
        /// Entering and leaving only toggle the hover flag; the next paint shows the hot or normal
        /// look.
        /// </summary>
        void BoutonUpDown_MouseEnter(object sender, EventArgs e)
        {
            BMouseEnter = true;
            Invalidate();
        }

        void BoutonUpDown_MouseLeave(object sender, EventArgs e)
        {
            BMouseEnter = false;
            Invalidate();
        }

        /// <summary>
        /// Releasing any mouse button clears the pressed flag, so the next paint falls back to hot
        /// or normal.
        /// </summary>
        void BoutonUpDown_MouseUp(object sender, MouseEventArgs e)
        {
            BMousePress = false;
            Invalidate();
        }

        void BoutonUpDown_MouseDown(object sender, MouseEventArgs e)
        {
            // Control.MouseButtons reads the buttons held right now. The equality test sets the
            // pressed flag only when the left button alone is down, so a right click or a chord of
            // two buttons leaves it unchanged.
            if (Control.MouseButtons == MouseButtons.Left)
            {
                BMousePress = true;
                Invalidate();
            }
        }

        /// <summary>
        /// Calls OnClick directly, raising Click without mouse input. BMousePress is not touched,
        /// so no pressed look is drawn.
        /// </summary>
        public void PerformClick()
        {
            OnClick(EventArgs.Empty);
        }
    }
}
