/*
 * A ToolStrip that themes itself with the menu font, the first background colour and the text
 * colour. It runs UpdateIU whenever it is re-parented, using the hosting form's UserConfort.
 */
using System;
using System.Windows.Forms;
using TemplateObjet;

namespace MelnoBex
{
    public class VToolStrip : ToolStrip, IUpdateIU
    {
        public VToolStrip()
        {
            InitializeComponent();
        }

        public virtual void UpdateIU(UserConfort UserConfort)
        {
            if (Parametre.Params.DesignMode == false & Parametre.CurrentUser.Params != null && Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre != null)
            {
                this.Font = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontMenu;
                this.BackColor = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurfond1;
                this.ForeColor = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurText;
                VUserControl.IUpDateIUControl(this, UserConfort);
            }
        }

        private void InitializeComponent()
        {
            this.ParentChanged += VToolStrip_ParentChanged;
        }

        /// <summary>
        /// FindForm returns the form now hosting the strip; if there is none, or it does not
        /// implement IUserConfort, no theming happens here.
        /// </summary>
        private void VToolStrip_ParentChanged(object sender, EventArgs e)
        {
            IUserConfort suc = this.FindForm() as IUserConfort;
            if (suc != null)
                this.UpdateIU(suc.UserConfort);
        }
    }

}
