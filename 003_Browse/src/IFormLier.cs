using System;

namespace Browse
{
    /// <summary>
    /// Fiche ouverte depuis une liste (its entry form), kept in Fiches.FicheEncours until it is
    /// closed.
    /// </summary>
    public interface IFormLier : IDisposable
    {
        bool IsDisposed { get; }
    }
}
