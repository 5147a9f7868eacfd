/*
 * A ToolStripContainer whose constructor sets fixed docks, orientations, row margins, sizes and
 * control colours for its four side panels and content panel. UpdateIU applies the theme's menu
 * font and first background colour to the container and all five panels. It then passes each panel
 * separately to VUserControl.IUpDateIUControl so their contents are themed too.
 */
using System.Windows.Forms;
using TemplateObjet;

namespace MelnoBex
{
    public class VToolStripContainer : ToolStripContainer, IUpdateIU
    {
        public VToolStripContainer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lays out a 150×175 content area; the side panels start with zero thickness and grow once
        /// strips are added.
        /// </summary>
        private void InitializeComponent()
        {
            BottomToolStripPanel.BackColor = System.Drawing.SystemColors.Control;
            BottomToolStripPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            BottomToolStripPanel.Location = new System.Drawing.Point(0, 175);
            BottomToolStripPanel.Name = "";
            BottomToolStripPanel.Orientation = System.Windows.Forms.Orientation.Horizontal;
            BottomToolStripPanel.RowMargin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            BottomToolStripPanel.Size = new System.Drawing.Size(150, 0);
            ContentPanel.BackColor = System.Drawing.SystemColors.Control;
            ContentPanel.Size = new System.Drawing.Size(150, 175);
            LeftToolStripPanel.BackColor = System.Drawing.SystemColors.Control;
            LeftToolStripPanel.Dock = System.Windows.Forms.DockStyle.Left;
            LeftToolStripPanel.Location = new System.Drawing.Point(0, 0);
            LeftToolStripPanel.Name = "";
            LeftToolStripPanel.Orientation = System.Windows.Forms.Orientation.Vertical;
            LeftToolStripPanel.RowMargin = new System.Windows.Forms.Padding(0, 3, 0, 0);
            LeftToolStripPanel.Size = new System.Drawing.Size(0, 175);
            RightToolStripPanel.BackColor = System.Drawing.SystemColors.Control;
            RightToolStripPanel.Dock = System.Windows.Forms.DockStyle.Right;
            RightToolStripPanel.Location = new System.Drawing.Point(150, 0);
            RightToolStripPanel.Name = "";
            RightToolStripPanel.Orientation = System.Windows.Forms.Orientation.Vertical;
            RightToolStripPanel.RowMargin = new System.Windows.Forms.Padding(0, 3, 0, 0);
            RightToolStripPanel.Size = new System.Drawing.Size(0, 175);
            TopToolStripPanel.BackColor = System.Drawing.SystemColors.Control;
            TopToolStripPanel.Dock = System.Windows.Forms.DockStyle.Top;
            TopToolStripPanel.Location = new System.Drawing.Point(0, 0);
            TopToolStripPanel.Name = "";
            TopToolStripPanel.Orientation = System.Windows.Forms.Orientation.Horizontal;
            TopToolStripPanel.RowMargin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            TopToolStripPanel.Size = new System.Drawing.Size(150, 0);
        }

        public virtual void UpdateIU(UserConfort UserConfort)
        {
            // Skipped in design mode or when user params or the menu font are missing.
            if (Parametre.Params.DesignMode == false & Parametre.CurrentUser.Params != null && Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontMenu != null)
            {
                this.Font = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontMenu;
                this.BackColor = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond1;
                this.BottomToolStripPanel.BackColor = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond1;
                this.TopToolStripPanel.BackColor = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond1;
                this.LeftToolStripPanel.BackColor = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond1;
                this.RightToolStripPanel.BackColor = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond1;
                this.ContentPanel.BackColor = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond1;
                // Each panel is themed separately, since they are distinct child controls of the
                // container.
                VUserControl.IUpDateIUControl(this.BottomToolStripPanel, UserConfort);
                VUserControl.IUpDateIUControl(this.LeftToolStripPanel, UserConfort);
                VUserControl.IUpDateIUControl(this.TopToolStripPanel, UserConfort);
                VUserControl.IUpDateIUControl(this.RightToolStripPanel, UserConfort);
                VUserControl.IUpDateIUControl(this.ContentPanel, UserConfort);
            }
        }
    }

}
