using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MelnoBex;

namespace AvForm
{
    /// <summary>
    /// Base of the program's windows: a themed window with its tooltip provider, which puts itself
    /// back where the user left it and tells its derived windows when its saved settings are read
    /// and about to be written.
    /// </summary>
    public partial class VForm : ThemeForm
    {
        /// <summary>
        /// Tooltips of the window's controls.
        /// </summary>
        protected VTooltip vToolTip;

        private bool _AutoVisible = true;

        public VForm()
        {
            vToolTip = new VTooltip();
            Load += VForm_Load;
            FormClosing += VForm_FormClosing;
        }

        /// <summary>
        /// Raised when the window is about to write its settings, before it closes.
        /// </summary>
        public event EventHandler AvantSauvegardXml;

        /// <summary>
        /// Raised when the window has read its settings back, as it loads.
        /// </summary>
        public event EventHandler ApresLectureXml;

        /// <summary>
        /// Whether plug-ins may add their entries to this window.
        /// </summary>
        [Description("Autorise les plugins à compléter la fenêtre")]
        [Category("VForm")]
        [DefaultValue(true)]
        public bool AuthorizePlugin { get; set; } = true;

        /// <summary>
        /// When true, the window's place and size are kept for the user and given back at the next
        /// opening.
        /// </summary>
        [Description("Sauvegarde de la position et de la taille de la fenêtre")]
        [Category("VForm")]
        [DefaultValue(true)]
        public bool SauvePos { get; set; } = true;

        /// <summary>
        /// When false the window stays hidden, even when shown, until ForceVisible.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(true)]
        public bool AutoVisible
        {
            get { return _AutoVisible; }
            set { _AutoVisible = value; }
        }

        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(value && (_AutoVisible || DesignMode));
        }

        /// <summary>
        /// Lets a window made hidden with AutoVisible show again and brings it to the front when
        /// it is shown.
        /// </summary>
        public void ForceVisible()
        {
            _AutoVisible = true;
            if (Visible)
                BringToFront();
        }

        /// <summary>
        /// Shows the window modeless in front of its Owner.
        /// </summary>
        public void ShowOwned()
        {
            ShowOwned(Owner);
        }

        /// <summary>
        /// Shows the window modeless in front of the given window.
        /// </summary>
        public void ShowOwned(IWin32Window Owner)
        {
            if (Owner != null && Owner != this)
                Show(Owner);
            else
                Show();
        }

        /// <summary>
        /// Closes the window and frees it at once, from any thread.
        /// </summary>
        public void Kill()
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(Kill));
                return;
            }
            Close();
            Dispose();
        }

        private void VForm_Load(object sender, EventArgs e)
        {
            if (SauvePos)
            {
                Rectangle bounds = Rectangle.Empty;
                bounds.X = (int)UserConfort.LoadParam("Left", Left);
                bounds.Y = (int)UserConfort.LoadParam("Top", Top);
                bounds.Width = (int)UserConfort.LoadParam("Width", Width);
                bounds.Height = (int)UserConfort.LoadParam("Height", Height);
                // A place saved on a screen that is no longer there is not given back.
                if (Screen.AllScreens.Length > 0 && Array.Exists(Screen.AllScreens, s => s.WorkingArea.IntersectsWith(bounds)))
                {
                    StartPosition = FormStartPosition.Manual;
                    Bounds = bounds;
                }
                if ((bool)UserConfort.LoadParam("Maximized", false))
                    WindowState = FormWindowState.Maximized;
            }
            ApresLectureXml?.Invoke(this, EventArgs.Empty);
        }

        private void VForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.Cancel)
                return;
            AvantSauvegardXml?.Invoke(this, EventArgs.Empty);
            if (SauvePos && WindowState != FormWindowState.Minimized)
            {
                Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
                UserConfort.SauvParam("Left", bounds.X);
                UserConfort.SauvParam("Top", bounds.Y);
                UserConfort.SauvParam("Width", bounds.Width);
                UserConfort.SauvParam("Height", bounds.Height);
                UserConfort.SauvParam("Maximized", WindowState == FormWindowState.Maximized);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && vToolTip != null)
            {
                vToolTip.Dispose();
                vToolTip = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Menu entry of the plug-in that opened the window, null when it was opened otherwise;
        /// the window posts its counters (CustomInfos) through it.
        /// </summary>
        public PlugIns.PluginEntry PluginEntry { get; set; }

        /// <summary>
        /// Parameters given by the window that opens this one (a plug-in's list type, its filter
        /// component, ...), read by the window when it loads.
        /// </summary>
        public object[] ParamPlug { get; set; }

        /// <summary>
        /// Raised once the window is closed, when the window that opened it has the hand again;
        /// the sender is this window, whose DialogResult tells how it was left.
        /// </summary>
        public event EventHandler ApresParentReactive;

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            ApresParentReactive?.Invoke(this, EventArgs.Empty);
        }
    }
}
