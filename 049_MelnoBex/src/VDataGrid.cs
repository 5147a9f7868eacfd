using System.Resources;
using System.Security;
using System.Security.Cryptography;

using System.Windows.Forms;

namespace MelnoBex
{
    /// <summary>
    /// DataGrid with double buffering enabled to reduce flicker while it repaints.
    /// </summary>
    public class VDataGrid : System.Windows.Forms.DataGrid
    {
        /// <summary>
		/// Constructeur
		/// </summary>
		public VDataGrid()
		{
			// Lors de la réception d'un message de mise à jour du dessin, on suppose que
			// double tampon et l'ignorer.  UserPaint doit être vrai pour que cela fonctionne.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

			// Cet appel est requis par le constructeur du Concepteur Windows Contrôles.
			InitializeComponent();

		}

        private void InitializeComponent()
        {

        }


    }
}
