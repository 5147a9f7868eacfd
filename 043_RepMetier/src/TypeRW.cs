using System;

namespace RepMetier
{
    /// <summary>
    /// Mode d'accès d'une table ou d'un champ : read (RWR), write (RWW), both, or neither. Read
    /// and READ_AND_WRITE are the mode of a table that is loaded and saved (the customer tables
    /// are built with Read and must save); LECTURE is read only.
    /// </summary>
    [Flags]
    public enum TypeRW
    {
        None = 0,
        RWR = 1,
        RWW = 2,
        LECTURE = RWR,
        READ_AND_WRITE = RWR | RWW,
        Read = RWR | RWW
    }
}
