using System.Collections.Generic;

namespace Listes
{
    /// <summary>
    /// Looks of a list's cells; Add gives the number a cell takes it by (BListViewSubItem.Apparence).
    /// </summary>
    public class BStyleCollection : List<BStyle>
    {
        public new int Add(BStyle Style)
        {
            base.Add(Style);
            return Count - 1;
        }
    }
}
