namespace Listes
{
    /// <summary>
    /// A window in which the user chooses a row, opened from a lookup box: it may be narrowed by
    /// a condition or a filter and told which row to show first.
    /// </summary>
    public interface IWinSelect
    {
        /// <summary>
        /// Extra SQL condition on the rows offered, without "WHERE"; "" for none.
        /// </summary>
        string AddConditionWhere { get; set; }

        /// <summary>
        /// Reference of the row to show selected when the window opens.
        /// </summary>
        string SelectedReference { set; }

        /// <summary>
        /// Narrows the rows offered by a filter of the window's own kind.
        /// </summary>
        void Filtre(object Filtre);
    }
}
