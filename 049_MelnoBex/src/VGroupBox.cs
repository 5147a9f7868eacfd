using System.Windows.Forms;
using Parametre;
using TemplateObjet;

namespace MelnoBex
{
    /// <summary>
    /// Group box that takes the current user's theme font and text colour and passes the theme on
    /// to the controls it holds.
    /// </summary>
    public class VGroupBox : GroupBox, IUpdateIU
    {
        public virtual void UpdateIU(UserConfort UserConfort)
        {
            if (Params.DesignMode || CurrentUser.Params == null)
                return;
            ForeColor = CurrentUser.Params.LocalComportement.Theme.ParamsCouleurText;
            if (CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre != null)
                Font = CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre;
            if (Parent != null)
                BackColor = Parent.BackColor;
            VUserControl.IUpDateIUControl(this, UserConfort);
        }
    }
}
