using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace AvForm
{
    /// <summary>
    /// Small borderless window that pops up in the bottom right corner of the screen with a title
    /// and a message, and can close itself after a delay. Derived windows draw their own content
    /// in Bound. Only Global.IconType.None exists, so no icon is drawn.
    /// </summary>
    public class GeneralAlertWindow : Form
    {
        private const int TitleHeight = 22;

        /// <summary>
        /// Message of the window, drawn in Bound by default.
        /// </summary>
        protected string _Message;

        private Timer _CloseTimer;

        public GeneralAlertWindow(string Title, string Message, Global.IconType Icon)
        {
            _Message = Message ?? "";
            Text = Title ?? "";
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(260, 220);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            Rectangle area = Screen.PrimaryScreen != null ? Screen.PrimaryScreen.WorkingArea : new Rectangle(0, 0, 800, 600);
            Location = new Point(area.Right - Width - 8, area.Bottom - Height - 8);
            Click += (sender, e) => Close();
        }

        /// <summary>
        /// Part of the window under its title where the content is drawn.
        /// </summary>
        public Rectangle Bound
        {
            get { return new Rectangle(4, TitleHeight + 4, ClientSize.Width - 8, ClientSize.Height - TitleHeight - 8); }
        }

        /// <summary>
        /// Closes the window the given number of seconds from now; a new call replaces the
        /// previous delay.
        /// </summary>
        public void PlanCloseTo(int Seconds)
        {
            if (_CloseTimer == null)
            {
                _CloseTimer = new Timer();
                _CloseTimer.Tick += (sender, e) =>
                {
                    _CloseTimer.Stop();
                    Close();
                };
            }
            _CloseTimer.Stop();
            _CloseTimer.Interval = Math.Max(1, Seconds * 1000);
            _CloseTimer.Start();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle all = ClientRectangle;
            using (LinearGradientBrush back = new LinearGradientBrush(all, SystemColors.ActiveCaption, SystemColors.ControlDarkDark, LinearGradientMode.Vertical))
                g.FillRectangle(back, all);
            g.DrawRectangle(SystemPens.ControlDarkDark, 0, 0, all.Width - 1, all.Height - 1);
            using (Font f = new Font(Font, FontStyle.Bold))
            using (StringFormat sf = new StringFormat { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap })
                g.DrawString(Text, f, SystemBrushes.ActiveCaptionText, new RectangleF(6, 0, all.Width - 12, TitleHeight), sf);
            DrawContains(e);
        }

        /// <summary>
        /// Draws the content of the window in Bound: the message, centred.
        /// </summary>
        protected virtual void DrawContains(PaintEventArgs e)
        {
            using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                e.Graphics.DrawString(_Message, Font, Brushes.White, Bound, sf);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _CloseTimer != null)
            {
                _CloseTimer.Dispose();
                _CloseTimer = null;
            }
            base.Dispose(disposing);
        }
    }
}
