using System.Windows.Forms;
using Parametre;
using TemplateObjet;

namespace MelnoBex
{
    /// <summary>
    /// User control that takes the current user's window font and its parent's back colour, and
    /// passes the theme on to the controls it holds.
    /// </summary>
    public class VUserControl : UserControl, IUpdateIU
    {
        public virtual void UpdateIU(UserConfort UserConfort)
        {
            // Nothing is applied in the designer or when the user has no window font.
            if (Params.DesignMode || CurrentUser.Params == null || CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre == null)
                return;
            Font = CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre;
            if (Parent != null && BackColor != System.Drawing.Color.Transparent)
                BackColor = Parent.BackColor;
            IUpDateIUControl(this, UserConfort);
        }

        /// <summary>
        /// Applies the theme to every control held by Control: a control that themes itself gets
        /// UpdateIU (and passes it on to its own children), the others are walked through.
        /// </summary>
        public static void IUpDateIUControl(Control Control, UserConfort UserConfort)
        {
            if (Control == null)
                return;
            foreach (Control child in Control.Controls)
            {
                IUpdateIU updatable = child as IUpdateIU;
                if (updatable != null)
                    updatable.UpdateIU(UserConfort);
                else
                    IUpDateIUControl(child, UserConfort);
            }
        }
    }
}
