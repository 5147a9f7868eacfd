using System.ComponentModel;
using System.Windows.Forms;
using utilitaires;


namespace MelnoBex
{
	/// <summary>
	/// Description résumée de VRichTextBox.
	/// </summary>
	public class VRichTextBox:RichTextBox
	{
		/// <summary>
		/// Painting is done only in WM_PAINT into a back buffer, which prevents flicker while
		/// redrawing.
		/// </summary>
		public VRichTextBox():base()
		{
			//--- pour eviter le scintillement lors des dessins
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer ,true);			
			InitializeComponent();
		}

		private void InitializeComponent()
		{
		}
	}
}
