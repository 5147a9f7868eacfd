/*
 * A waiting panel control that hands its title text, its progress-spinner switch and all of its
 * painting to a GraphicWaiter bound to the control itself. The waiter starts once the control
 * loads.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using MelnoBex;
using System.Drawing;

namespace DesignProgress
{
	public class VPanelWaiter : VUserControl
	{
		System.ComponentModel.Container components = null;

        GraphicWaiter _waiter;

        [Description("Spécifie un texte qui sera affiché à l'utilisateur pendant l'opération")]
        [Category("Design")]
        public string Title
        {
            get { return _waiter.Text; }
            set { _waiter.Text = value; }
        }

        [Description("Obtient ou définit si le tournicotton est activé")]
        [Category("Design")]
        public bool ShowProgress
        {
            get { return _waiter.ShowProgress;}
            set { _waiter.ShowProgress = value; }
        }

		public VPanelWaiter()
		{
			InitializeComponent();
            // The waiter must exist before Title or ShowProgress is used, since both forward
            // straight to it.
            _waiter = new GraphicWaiter(this);
            this.Load += VPanelWaiter_Load;
        }
        private void VPanelWaiter_Load(object sender, EventArgs e)
        {
            // Waiting begins at Load, not at construction.
            _waiter.StartWait();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // Drawing is left entirely to the waiter, which is given the control's current
            // BackColor.
            _waiter.Paint(e.Graphics, BackColor);        
        }
        

        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		}
	}
}
