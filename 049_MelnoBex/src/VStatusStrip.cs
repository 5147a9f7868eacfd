using System.Windows.Forms;

namespace MelnoBex {
	/// <summary>
	/// VStatusStrip is a StatusStrip inherited control
	/// </summary>
	public class VStatusStrip : System.Windows.Forms.StatusStrip 
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public VStatusStrip() 
		{
			// Same flicker settings as VStatusBar; the base status strip is otherwise unchanged.
			this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		}
	}
}
