namespace Listes
{
    /// <summary>
    /// Cellule d'une ligne : the value shown, the values its column's formatting procedure reads,
    /// and its look.
    /// </summary>
    public class BListViewSubItem
    {
        /// <summary>
        /// Value shown, written as the column's FormatChamp says (a date, a number or a text).
        /// </summary>
        public object donnee;

        /// <summary>
        /// Values read for the cell (an object[] for several SQL fields), handed to the column's
        /// procStyle when it has one; null otherwise.
        /// </summary>
        public object Donnees;

        /// <summary>
        /// Number of the cell's BStyle in the list's StyleCase; 0 for the row's own look.
        /// </summary>
        public int Apparence;
    }
}
