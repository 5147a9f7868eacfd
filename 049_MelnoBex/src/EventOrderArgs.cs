using System;

namespace MelnoBex
{
    /// <summary>
    /// Arguments of a change of the order list of a schema.
    /// </summary>
    public class EventOrderArgs : EventArgs
    {
    }
}
