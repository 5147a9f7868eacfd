/*
 * A bare Control that only turns on AllPaintingInWmPaint and OptimizedDoubleBuffer drawing, with
 * no painting or dialog logic of its own.
 */
using System.Windows.Forms;

namespace MelnoBex
{
    public class VOpenFileDialog : Control
    {
        public VOpenFileDialog()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            
            //Initialisations requises pour le Concepteur
            InitializeComponent();
        }

        private void InitializeComponent()
        {

        }
    }

}
