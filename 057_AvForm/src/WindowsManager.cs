using System.Windows.Forms;

namespace AvForm
{
    /// <summary>
    /// Opens the program's windows and knows its main window, through which background jobs reach
    /// the user interface thread.
    /// </summary>
    public class WindowsManager
    {
        /// <summary>
        /// The one manager of the program.
        /// </summary>
        public static readonly WindowsManager Manager = new WindowsManager();

        private Form _MainWindow;

        /// <summary>
        /// The program's main window; until one is given, the first window still open.
        /// </summary>
        public Form MainWindow
        {
            get
            {
                if (_MainWindow != null && !_MainWindow.IsDisposed)
                    return _MainWindow;
                return Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            }
            set { _MainWindow = value; }
        }

        /// <summary>
        /// Shows a window modeless, in front of Owner when one is given.
        /// </summary>
        public void Open(Form Owner, Form Window)
        {
            VForm vform = Window as VForm;
            if (vform != null)
                vform.ShowOwned(Owner);
            else if (Owner != null)
                Window.Show(Owner);
            else
                Window.Show();
        }
    }
}
