/*
 * A Timer subclass with an empty InitializeComponent and nothing added.
 */
using System.Windows.Forms;

namespace MelnoBex
{
    public class VTimer : Timer
    {
        public VTimer()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
        }
    }
}
