using System.ComponentModel;
using Listes;

namespace Browse
{
    /// <summary>
    /// Colonne d'une liste lue en base (Browse): the SQL fields it reads, one or several
    /// separated by commas ("code_rf, libelle"), which its cells' formatting procedure receives
    /// in that order.
    /// </summary>
    [ToolboxItem(false)]
    [DesignTimeVisible(false)]
    public class BrowseColumnHeader : BColumnHeader
    {
        /// <summary>
        /// SQL fields of the column, "" for a column the list does not read.
        /// </summary>
        [DefaultValue("")]
        public string ChampSQL { get; set; } = "";

        /// <summary>
        /// Number given by the host to find the column again (AutoFormat gives 200 + n to model
        /// property n and 300 + n to criterion property n); 0 for none.
        /// </summary>
        [DefaultValue(0)]
        public int Lieur { get; set; }

        /// <summary>
        /// Set by the designers of the callers; the list reads nothing from it.
        /// </summary>
        [DefaultValue(true)]
        public bool AutoGt { get; set; } = true;
    }
}
