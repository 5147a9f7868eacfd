/*
 * Adds to VPanel a minimum width (default 1) and a list position (default -1), both stored as
 * given for IFlowPanels, and sets a Control-colored background.
 */
namespace MelnoBex
{
    public class VPanelFlow : VPanel, IFlowPanels
    {
        private int _MinWidth = 1;
        private int _Listpos = -1;

        public VPanelFlow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This runs after VPanel's constructor has hooked ParentChanged, so the back color is
        /// already set when a parent first triggers UpdateIU.
        /// </summary>
        private void InitializeComponent()
        {
            BackColor = System.Drawing.SystemColors.Control;
        }

        public int MinWidth
        {
            get { return _MinWidth; }
            set { _MinWidth = value; }
        }

        public int ListPos
        {
            get { return _Listpos; }
            set { _Listpos = value; }
        }
    }
}
