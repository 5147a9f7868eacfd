// Stand-in for one export of EditionsSpec's data-export task (EditionsSpec.Cron.Export), whose
// engine is not part of the shipped source.
namespace EditionsSpec.Cron
{
    /// <summary>
    /// Une exportation : the rows of «SELECT Fields From» that the task's filter lets pass, in the
    /// file «FileName-date.csv».
    /// </summary>
    public class ExportItem
    {
        public string FileName = "";

        /// <summary>
        /// Colonnes, as in a SELECT («l.*», «l.no_ligvte, l.libelle»); the header of the file
        /// gives their names.
        /// </summary>
        public string Fields = "";

        /// <summary>
        /// Clause FROM, whose tables and aliases the filter is written on («FROM ligvte AS l»)
        /// </summary>
        public string From = "";

        /// <summary>
        /// ORDER BY of the rows; "" for none
        /// </summary>
        public string OrderBy = "";
    }
}
