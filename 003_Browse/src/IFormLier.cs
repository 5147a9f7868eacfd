using System;
using System.Windows.Forms;

namespace Browse
{
    /// <summary>
    /// Fiche ouverte depuis une liste (its entry form), kept in Fiches.FicheEncours until it is
    /// closed.
    /// </summary>
    public interface IFormLier : IDisposable
    {
        bool IsDisposed { get; }

        /// <summary>
        /// Data the list's host hands on to the form (BrowseEventDataArgs.BrowseContext), before
        /// it opens.
        /// </summary>
        void SetBrowseContext(object Data);

        /// <summary>
        /// Opens the form over Owner: on the row of that reference, or for a new row when it is
        /// null.
        /// </summary>
        void Ouvrir(Form Owner, object ChampDeReference);
    }
}
