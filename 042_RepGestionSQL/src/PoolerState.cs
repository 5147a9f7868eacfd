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
    }
}
