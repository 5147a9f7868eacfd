using System;

namespace RepGestionSQL
{
    /// <summary>
    /// Etat du pool de connexions, cumulable.
    /// </summary>
    [Flags]
    public enum PoolerState
    {
        Initing = 1,
        CreatingBase = 2,
        UpdatingSGBDM = 4,
        ConversionError = 8,
        /// <summary>L'utilisateur de la base n'a pas les droits qu'il faut.</summary>
        InsufficientRight = 16,
    }
}
