using System;

namespace Listes
{
    /// <summary>
    /// The rows a Browse has just shown.
    /// </summary>
    public class EventBrowseArgs : EventArgs
    {
        public readonly BListViewItemCollection Items;

        public EventBrowseArgs(BListViewItemCollection Items)
        {
            this.Items = Items;
        }
    }
}
