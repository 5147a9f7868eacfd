using System;

namespace IOLicence
{
    /// <summary>
    /// State of a seat token held by a replication service, as flags. A token is free, given to a
    /// session, or handed over to another service; a token given to a session carries the
    /// session-side flags (IsActive, IsNotEnough, IsUnused, Substituted). The other names are those
    /// the callers use for the same states.
    /// </summary>
    [Flags]
    public enum TokenState
    {
        /// <summary>No state: a count asked with it finds nothing.</summary>
        Null = 0,

        /// <summary>Held by this service and given to no session.</summary>
        Free = 0x1,

        /// <summary>Given to a session.</summary>
        Used = 0x2,

        /// <summary>Handed over to another replication service.</summary>
        Transferred = 0x4,

        /// <summary>The session works with this token (given: Used).</summary>
        IsActive = Used,

        /// <summary>The session waits for a token of its own kind and works with this one meanwhile.</summary>
        IsNotEnough = 0x20,

        /// <summary>The session gave the token back (free again).</summary>
        IsUnused = Free,

        /// <summary>Given in place of a token of the kind the session asked for.</summary>
        Substituted = 0x80,

        InUse = Used,
        Busy = Used,
        _USED = Used,

        /// <summary>Held by this service, free or given to a session.</summary>
        Available = Free | Used,
        _AVAILABLE = Available,

        /// <summary>Every token, wherever it is.</summary>
        Complete = Free | Used | Transferred,
    }
}
