/*
 * Extends Panel with an optional frame painted over the base panel and with theme hookup through
 * IUpdateIU. ExStyle picks the frame: XP, LightRaise, LightDown and Warn each draw edges, and any
 * other value draws none. Changing ExStyle repaints the panel. When the panel gets a
 * non-transparent parent, it looks up its form as IUserConfort and calls UpdateIU. UpdateIU copies
 * the user's window font and the parent's back color, then hands the panel to
 * VUserControl.IUpDateIUControl. WndProc forces a synchronous repaint on three window messages
 * before the base handling runs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Drawing.Design;

using Parametre;
using TemplateObjet;

namespace MelnoBex
{
    public class VPanel : Panel, IUpdateIU
    {
        private PanelExStyle _ExStyle = PanelExStyle.Normal;
        /// <summary>
        /// The designer default is Normal, which has no case in OnPaint's switch and so draws no
        /// frame.
        /// </summary>
        [Description("Dessins spéciaux"), Category("Apparence"), Browsable(true), DefaultValue(typeof(PanelExStyle), "Normal")]
        public PanelExStyle ExStyle { get { return this._ExStyle; } set { this._ExStyle = value; this.Invalidate(); } }

        public VPanel()
        {
            SetStyle(ControlStyles.ContainerControl | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);

            // ResizeRedraw is switched off, so a resize does not by itself invalidate the whole
            // panel.
            SetStyle(ControlStyles.ResizeRedraw, false);

            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.ParentChanged += new EventHandler(this.VPanel_ParentChanged);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            // The base panel paints first and the frame is drawn over it on the outermost pixels;
            // Width - 1 and Height - 1 are the last visible coordinates.
            base.OnPaint(pe);
            Pen color1, color2;
            switch (this._ExStyle)
            {
                case PanelExStyle.XP:
                    pe.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, this.Width - 1, this.Height - 1);
                    break;
                // Light top and left edges with dark bottom and right edges give a raised look.
                // LightDown swaps the two for a sunken look.
                case PanelExStyle.LightRaise:
                    pe.Graphics.DrawLine(SystemPens.ControlLight, new Point(0, 0), new Point(0, pe.ClipRectangle.Bottom - 1));
                    pe.Graphics.DrawLine(SystemPens.ControlLight, new Point(0, 0), new Point(this.Width - 1, 0));
                    pe.Graphics.DrawLine(SystemPens.ControlDark, new Point(0, this.Height - 1), new Point(this.Width - 1, this.Height - 1));
                    pe.Graphics.DrawLine(SystemPens.ControlDark, new Point(this.Width - 1, 0), new Point(this.Width - 1, this.Height - 1));
                    break;
                case PanelExStyle.LightDown:
                    pe.Graphics.DrawLine(SystemPens.ControlDark, new Point(0, 0), new Point(0, this.Height - 1));
                    pe.Graphics.DrawLine(SystemPens.ControlDark, new Point(0, 0), new Point(this.Width - 1, 0));
                    pe.Graphics.DrawLine(SystemPens.ControlLight, new Point(0, this.Height - 1), new Point(this.Width - 1, this.Height - 1));
                    pe.Graphics.DrawLine(SystemPens.ControlLight, new Point(this.Width - 1, 0), new Point(this.Width - 1, this.Height - 1));
                    break;
                // Tomato on the top and left edges, Crimson on the bottom and right.
                case PanelExStyle.Warn:
                    color1 = new Pen(Color.Tomato);
                    color2 = new Pen(Color.Crimson);
                    pe.Graphics.DrawLine(color1, new Point(0, 0), new Point(0, this.Height - 1));
                    pe.Graphics.DrawLine(color1, new Point(0, 0), new Point(this.Width - 1, 0));
                    pe.Graphics.DrawLine(color2, new Point(0, this.Height - 1), new Point(this.Width - 1, this.Height - 1));
                    pe.Graphics.DrawLine(color2, new Point(this.Width - 1, 0), new Point(this.Width - 1, this.Height - 1));
                    break;
            }
        }

        /// <summary>
        /// Acts only outside design mode, and only when the current user has parameters with a
        /// window font set; otherwise the panel is left unchanged. The UserConfort argument is only
        /// passed on to VUserControl.IUpDateIUControl.
        /// </summary>
        public virtual void UpdateIU(UserConfort UserConfort)
        {
            if (Params.DesignMode == false && Parametre.CurrentUser.Params != null)
                if (Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre != null)
                {
                    this.Font = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre;
                    // Without a parent the back color stays as it is.
                    if (Parent != null) this.BackColor = this.Parent.BackColor;
                    VUserControl.IUpDateIUControl(this, UserConfort);
                }
        }

        /// <summary>
        /// For each of the three listed messages, Update first paints any region already
        /// invalidated. Every message, listed or not, still reaches the base handler.
        /// </summary>
        protected override void WndProc(ref Message message)
        {
            switch (message.Msg)
            {
                case 0x0114:
                    this.Update();
                    break;
                case 0x0115:
                    this.Update();
                    break;
                case 0x020A:
                    this.Update();
                    break;
            }

            base.WndProc(ref message);
        }

        /// <summary>
        /// Re-applies the theme when the panel is placed in a parent. A transparent panel is
        /// skipped, and so is a panel whose form does not implement IUserConfort.
        /// </summary>
        private void VPanel_ParentChanged(object sender, EventArgs e)
        {
            if (this.BackColor != Color.Transparent)
                if (this.Parent != null)
                {
                    IUserConfort UserConfort = this.FindForm() as IUserConfort;
                    if (UserConfort != null) this.UpdateIU(UserConfort.UserConfort);
                }
        }
    }
}
