/*
 * A TrackBar with all-in-WM_PAINT and optimized double buffering enabled in its constructor;
 * nothing else added.
 */
using System.Windows.Forms;
using TemplateObjet;

namespace MelnoBex
{
    public class VTrackBar : TrackBar
    {
        public VTrackBar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            InitializeComponent();
        }

        private void InitializeComponent()
        {
        }

    }
}
