using System.Windows.Forms;

namespace MelnoBex
{
    public class BoutonSansFocus : VButton
    {
        /// <summary>
        /// Clearing Selectable keeps a click from taking focus away from the focused control.
        /// </summary>
        public BoutonSansFocus()
        {
            //Le principe attendu est un bouton de menu par exemple
            //Il ne doit pas recevoir le focus sur les ControlStyles mais il faut
            //aussi gérer TabStop=false
            this.SetStyle(ControlStyles.Selectable, false);
        }

        private void InitializeComponent()
        {
            this.TabStop = false;
        }
    }
}
