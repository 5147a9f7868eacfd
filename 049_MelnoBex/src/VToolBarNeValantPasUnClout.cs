/*
 * A ToolBar that UpdateIU themes from the current user's settings. It takes the window font and
 * text colour from the theme and the back colour from its parent, then hands itself to
 * VUserControl.IUpDateIUControl for further theming.
 */
using System.Windows.Forms;
using TemplateObjet;

namespace MelnoBex
{
    public class VToolBarNeValantPasUnClout : ToolBar, IUpdateIU
    {
        public VToolBarNeValantPasUnClout()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
        }

        internal const int __TailleDropDownButton = 12;

        public virtual void UpdateIU(UserConfort UserConfort)
        {
            // Skipped in design mode or when user params or the window font are missing.
            if (Parametre.Params.DesignMode == false & Parametre.CurrentUser.Params != null && Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre != null)
            {
                this.Font = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre;
                // Reads Parent.BackColor, so the toolbar must already have a parent when UpdateIU
                // runs.
                this.BackColor = this.Parent.BackColor;
                this.ForeColor = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurText;
                VUserControl.IUpDateIUControl(this, UserConfort);
            }
        }
    }
}
