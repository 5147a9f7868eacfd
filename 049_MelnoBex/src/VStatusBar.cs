using System.Windows.Forms;

namespace MelnoBex {
	/// <summary>
	/// VStatusBar is a StatusBar inherited control
	/// </summary>
	public class VStatusBar : System.Windows.Forms.StatusBar {
		/// <summary>
		/// Constructor
		/// </summary>
		public VStatusBar() {
			// AllPaintingInWmPaint and OptimizedDoubleBuffer reduce flicker; no other behaviour
			// changes.
			this.SetStyle( ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true );
			InitializeComponent();
		}
		private void InitializeComponent() {
		}
	}
}
