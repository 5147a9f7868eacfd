using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using TemplateObjet;
using utilitaires;

namespace MelnoBex
{
    //Implémente automatiquement le TableLayoutPanel avec une couleur d'arriere adapté au reste du groupe
    //Doit etre utiliser que pour les groupe de trois objets ou plus autrement utiliser un enchainement de panel
    public class VTableLayoutPanel : TableLayoutPanel, IUpdateIU
    {
        /// <summary>
        /// Double buffering is switched on before InitializeComponent so the panel never paints
        /// unbuffered.
        /// </summary>
        public VTableLayoutPanel()
        {
            // Prevent flickering and more
            this.SetStyle(ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);
            InitializeComponent();
        }

        private void InitializeComponent()
        {
        }

        /// <summary>
        /// Applies the theme only outside design mode and only when the current user has a window
        /// font. The back colour is copied from Parent, so the panel must already be parented.
        /// </summary>
        public virtual void UpdateIU(UserConfort UserConfort)
        {
            if (Parametre.Params.DesignMode == false & Parametre.CurrentUser.Params != null && Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre != null)
            {
                this.BackColor = this.Parent.BackColor;
                this.Font = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontFenetre;
                // Runs after this panel's own colour and font are set.
                VUserControl.IUpDateIUControl(this, UserConfort);
            }
        }
    }
}
