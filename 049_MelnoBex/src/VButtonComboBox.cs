/*
 * Paints the button part of a combo box in one of four visual states, drawn according to FlatStyle
 * and whether a system theme is active. OnPaint first works out a state code from Enabled, the
 * BMousePress and BMouseEnter flags of the base class, and Focused. It then branches into Flat,
 * Popup or 3D drawing. The 3D branch uses static VisualStyleRenderer instances that every instance
 * shares and that are created lazily on the first paint that finds a theme active. Without a
 * theme, the 3D branch falls back to classic ControlPaint button drawing.
 */
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
using LoadResources;
using utilitaires;

namespace MelnoBex
{
    public class VButtonComboBox : VButton
    {
        public VButtonComboBox() : base()
        {
        }
        //Style visuel bouton combobox 
        private static VisualStyleRenderer _RendererNormal;
        /// <summary>
        /// Together with _RendererNormal, these hold push-button renderers; being static, each is
        /// built only once, on a themed paint, and then shared by all instances.
        /// </summary>
        private static VisualStyleRenderer _RendererDisabled;
        private static VisualStyleRenderer _RendererHot;

        /// <summary>
        /// Drop-down button renderers, one per state; these are the ones the 3D branch picks from.
        /// </summary>
        private static VisualStyleRenderer _RendererDNormal;
        private static VisualStyleRenderer _RendererDDisabled;
        private static VisualStyleRenderer _RendererDHot;
        private static VisualStyleRenderer _RendererDPressed;

        /// <summary>
        /// Draws the whole control itself; the result depends on FlatStyle, the theme check and the
        /// state code computed below.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            // initialisation des textures de thèmes
            if (utilitaires.ThemeRoutines.IsThemeActive() == 1)
            {
                // Each renderer is created only while it is still null, so later paints reuse it;
                // if no theme is active, they stay null until a paint finds one.
                if (_RendererNormal == null) _RendererNormal = new VisualStyleRenderer(VisualStyleElement.Button.PushButton.Normal);
                if (_RendererDisabled == null) _RendererDisabled = new VisualStyleRenderer(VisualStyleElement.Button.PushButton.Disabled);
                if (_RendererHot == null) _RendererHot = new VisualStyleRenderer(VisualStyleElement.Button.PushButton.Hot);
                if (_RendererDNormal == null) _RendererDNormal = new VisualStyleRenderer(VisualStyleElement.ComboBox.DropDownButton.Normal);
                if (_RendererDDisabled == null) _RendererDDisabled = new VisualStyleRenderer(VisualStyleElement.ComboBox.DropDownButton.Disabled);
                if (_RendererDHot == null) _RendererDHot = new VisualStyleRenderer(VisualStyleElement.ComboBox.DropDownButton.Hot);
                if (_RendererDPressed == null) _RendererDPressed = new VisualStyleRenderer(VisualStyleElement.ComboBox.DropDownButton.Pressed);
            }
            // State code: 1 normal, 2 hot, 3 pressed, 4 disabled. The checks run in priority
            // order, so a disabled control is 4 even while pressed, and a focused control that the
            // mouse is not over still counts as hot (2).
            int stat = 1;

            if (!this.Enabled) { stat = 4; }
            else if (BMousePress) { stat = 3; }
            else if (BMouseEnter) { stat = 2; }
            else if (this.Focused) { stat = 2; }

            #region Flat style
            // FlatStyle
            if (this.FlatStyle == FlatStyle.Flat)
            {
                switch (stat)
                {
                    case 1: //Normal
                    case 4:	//Disabled
                        // Normal and disabled look the same here: a fill in the parent's colour
                        // and a 1-pixel black frame. The frame is one pixel narrower and shorter
                        // than the rectangle because DrawRectangle covers Width+1 by Height+1
                        // pixels; for a 20x20 control it runs from (0,0) to (19,19).
                        pe.Graphics.FillRectangle(new SolidBrush(this.Parent.BackColor), this.DisplayRectangle);
                        pe.Graphics.DrawRectangle(new Pen(Color.Black), new Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width-1, DisplayRectangle.Height-1));
                        break;

                    case 3:  //Appuyé
                        // Pressed uses the parent colour passed through Drawsplus.HLS_Transform
                        // with 10, while the hot state uses -10, so the two states get different
                        // fills from the same base colour.
                        pe.Graphics.FillRectangle(new SolidBrush(Drawsplus.HLS_Transform(this.Parent.BackColor, 10, 0)), this.DisplayRectangle);
                        // A 2-pixel pen straddles the rectangle's edge, so the frame is inset by
                        // one pixel and shrunk by two to stay inside the control.
                        pe.Graphics.DrawRectangle(new Pen(Color.Black, 2), new Rectangle(DisplayRectangle.X + 1, DisplayRectangle.Y + 1, DisplayRectangle.Width - 2, DisplayRectangle.Height - 2));
                        break;

                    case 2: //MouseIn
                        // Hot and focused gets the thick frame plus a focus cue; hot without focus
                        // gets the thin frame.
                        if (this.Focused)
                        {
                            pe.Graphics.FillRectangle(new SolidBrush(Drawsplus.HLS_Transform(this.Parent.BackColor, -10, 0)), this.DisplayRectangle);
                            pe.Graphics.DrawRectangle(new Pen(Color.Black, 2), new Rectangle(DisplayRectangle.X+1, DisplayRectangle.Y+1, DisplayRectangle.Width-2, DisplayRectangle.Height-2));

                            // Focus cue inset 4 pixels on each side: a 20x20 control gets a 12x12
                            // dotted rectangle at (4,4).
                            ControlPaint.DrawFocusRectangle(pe.Graphics, new Rectangle(DisplayRectangle.X + 4, DisplayRectangle.Y + 4, DisplayRectangle.Width - 8, DisplayRectangle.Height - 8), this.ForeColor, this.BackColor);
                        }
                        else
                        {
                            pe.Graphics.FillRectangle(new SolidBrush(Drawsplus.HLS_Transform(this.Parent.BackColor, -10, 0)), this.DisplayRectangle);
                            pe.Graphics.DrawRectangle(new Pen(Color.Black), new Rectangle(DisplayRectangle.X , DisplayRectangle.Y, DisplayRectangle.Width-1, DisplayRectangle.Height-1));
                        }
                        break;
                }
            }
            #endregion
            #region Popup style
            // Popup
            else if (this.FlatStyle == FlatStyle.Popup)
            {
                // Popup style shows a border only when hot or pressed; normal and disabled are a
                // plain fill in the parent's colour.
                switch (stat)
                {
                    case 1: //Normal
                    case 4:	//Disabled
                        pe.Graphics.FillRectangle(new SolidBrush(this.Parent.BackColor), this.DisplayRectangle);
                        break;

                    case 3:  //Appuyé
                        // Pressed is drawn as a flat, pushed classic button.
                        ControlPaint.DrawButton(pe.Graphics, this.DisplayRectangle, ButtonState.Flat | ButtonState.Pushed);
                        break;

                    case 2: //MouseIn
                        pe.Graphics.FillRectangle(new SolidBrush(this.Parent.BackColor), this.DisplayRectangle);
                        ControlPaint.DrawBorder3D(pe.Graphics, this.DisplayRectangle, Border3DStyle.RaisedInner);
                        break;
                }
            }
            #endregion
            #region Style 3D
            else
            {
                // Same check as at the start of this method, so the drop-down renderers have been
                // created by the time one is picked below.
                if (utilitaires.ThemeRoutines.IsThemeActive() == 1)
                {
                    VisualStyleRenderer Renderer = null;
                    // Maps each state code to its drop-down renderer: 1 normal, 4 disabled, 3
                    // pressed, 2 hot.
                    switch (stat)
                    {
                        case 1:
                            Renderer = _RendererDNormal ;
                            break;
                        case 4:
                            Renderer = _RendererDDisabled;
                            break;
                        case 3:
                            Renderer = _RendererDPressed;
                            break;
                        case 2:
                            Renderer = _RendererDHot;
                            break;
                    }

                    // The parent colour is filled first so any pixels the themed drop-down part
                    // leaves unpainted match the surrounding form.
                    pe.Graphics.FillRectangle(new SolidBrush(this.Parent.BackColor), this.DisplayRectangle);
                    Renderer.DrawBackground(pe.Graphics, this.DisplayRectangle);
                }
                else
                {
                    // Without a theme, the classic ControlPaint button is drawn, with ButtonState
                    // chosen from the state code.
                    switch (stat)
                    {
                        case 1:	//Normal
                            ControlPaint.DrawButton(pe.Graphics, this.DisplayRectangle, ButtonState.Normal);
                            break;
                        case 4:	//Disabled
                            ControlPaint.DrawButton(pe.Graphics, this.DisplayRectangle, ButtonState.Inactive);
                            break;
                        case 5:
                            ControlPaint.DrawButton(pe.Graphics, new Rectangle(DisplayRectangle.X + 1, DisplayRectangle.Y + 1, DisplayRectangle.Width - 2, DisplayRectangle.Height - 2), ButtonState.Normal);
                            pe.Graphics.DrawRectangle(new Pen(Color.Black), new Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width-1, DisplayRectangle.Height-1));

                            break;
                        case 3:  //Appuyé
                            ControlPaint.DrawButton(pe.Graphics, this.DisplayRectangle, ButtonState.Pushed);
                            break;

                        case 2: //MouseIn
                            // A focused hot button gets a one-pixel black frame around a button
                            // inset by one pixel; the frame is Width-1 by Height-1 for the same
                            // DrawRectangle reason as in the flat branch.
                            if (this.Focused)
                            {
                                ControlPaint.DrawButton(pe.Graphics, new Rectangle(DisplayRectangle.X + 1, DisplayRectangle.Y + 1, DisplayRectangle.Width - 2, DisplayRectangle.Height - 2), ButtonState.Normal);
                                pe.Graphics.DrawRectangle(new Pen(Color.Black), new Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width-1, DisplayRectangle.Height-1));
                            }
                            else
                                ControlPaint.DrawButton(pe.Graphics, this.DisplayRectangle, ButtonState.Normal);
                            // Placed after the if/else, so the focus rectangle is drawn in the hot
                            // state whether or not the control has focus.
                            ControlPaint.DrawFocusRectangle(pe.Graphics, new Rectangle(DisplayRectangle.X + 4, DisplayRectangle.Y + 4, DisplayRectangle.Width - 8, DisplayRectangle.Height - 8), this.ForeColor, this.BackColor);
                            break;
                    }
                }
            }
            #endregion
            }
    }
}
