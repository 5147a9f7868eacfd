using System;
using System.Windows.Forms;
using AvForm;
using LoadResources;

namespace Echeancier
{
    /// <summary>
    /// Window of the supplier payment schedules, opened from the Stock menu entry of the plug-in.
    /// </summary>
    public class ListeEcheanciers : VForm
    {
        public ListeEcheanciers()
        {
            Text = LoadPack.Translate("Echéanciers fournisseur");
        }
    }
}
