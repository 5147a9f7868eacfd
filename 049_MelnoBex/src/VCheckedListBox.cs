using System.Windows.Forms;
using LoadResources;

namespace MelnoBex
{
	/// <summary>
	/// Liste à cases à cocher avec double tampon.
	/// </summary>
	public class VCheckedListBox : System.Windows.Forms.CheckedListBox
	{
        public VCheckedListBox() : base()
        {
            // All painting happens in WM_PAINT on an off-screen buffer, which avoids a separate
            // background erase.
            SetStyle(ControlStyles.AllPaintingInWmPaint| ControlStyles.OptimizedDoubleBuffer, true);

            InitializeComponent();
        }

		private void InitializeComponent() {}
	}
}
