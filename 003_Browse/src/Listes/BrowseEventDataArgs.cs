using System;

namespace Listes
{
    /// <summary>
    /// A row of a list is created, modified, deleted or chosen: what the host needs to know, and
    /// the context it hands on to the entry form.
    /// </summary>
    public class BrowseEventDataArgs : EventArgs
    {
        /// <summary>
        /// True for a new row (creation), false for an existing one.
        /// </summary>
        public bool Creation;

        /// <summary>
        /// Reference of the row concerned (its SqlChampDeReference value), null for a creation.
        /// </summary>
        public object ChampDeReference;

        /// <summary>
        /// Set by a handler to hand data on to the entry form; null until then.
        /// </summary>
        public object BrowseContext;

        /// <summary>
        /// Set by a handler to stop what the list was about to do.
        /// </summary>
        public bool Cancel;

        public BrowseEventDataArgs()
        {
        }

        public BrowseEventDataArgs(bool Creation, object ChampDeReference)
        {
            this.Creation = Creation;
            this.ChampDeReference = ChampDeReference;
        }
    }
}
