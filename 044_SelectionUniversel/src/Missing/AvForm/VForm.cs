using System;
using System.Windows.Forms;

namespace AvForm
{
    public partial class VForm
    {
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
