using System.ComponentModel;
using System.Windows.Forms;
using Parametre;
using TemplateObjet;

namespace MelnoBex
{
    /// <summary>
    /// Label that takes the current user's theme text colour and font, unless ColorFix keeps its
    /// own.
    /// </summary>
    public class VLabel : Label, IUpdateIU
    {
        private bool _ColorFix = false;

        /// <summary>
        /// When true, UpdateIU leaves the fore colour and the font untouched.
        /// </summary>
        [Description("Si vrai le label garde ca couleur quelque soit le thème")]
        [Category("Apparence")]
        [Browsable(true)]
        [DefaultValue(false)]
        public bool ColorFix
        {
            get { return _ColorFix; }
            set { _ColorFix = value; }
        }

        public virtual void UpdateIU(UserConfort UserConfort)
        {
            if (Params.DesignMode || _ColorFix || CurrentUser.Params == null)
                return;
            ForeColor = CurrentUser.Params.LocalComportement.Theme.ParamsCouleurText;
            if (CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre != null)
                Font = CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre;
            // A label over a coloured parent shows that colour rather than its own.
            if (Parent != null && BackColor != System.Drawing.Color.Transparent)
                BackColor = Parent.BackColor;
        }
    }
}
