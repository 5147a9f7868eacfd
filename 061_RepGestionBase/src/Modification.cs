using System;

namespace RepGestionBase
{
    /// <summary>
    /// Kind of change made to rows of a table, as flags: the changes of a batch on one table are
    /// OR-ed together.
    /// </summary>
    [Flags]
    public enum Modification
    {
        INSERT = 0x1,
        UPDATE = 0x2,
        DELETE = 0x4,
        TRUNCATE = 0x8,
    }
}
