// Stand-in for an edition (an analysis definition) of the ManagedReports report engine
// (ManagedReports.Params.EMEdition), whose engine is not part of the shipped source. Its plainest
// form: a title and the SQL query whose rows are the report.
using System.Xml.Serialization;
using ManagedReports.Constantes;
using TemplateObjet;

namespace ManagedReports.Params
{
    /// <summary>
    /// Analyse : «SELECT Select From [WHERE filter] [GROUP BY GroupBy] [ORDER BY OrderBy]»; the
    /// first Levels columns of a row are its grouping keys, the others its values, each column
    /// titled by its name in the query. Its UID is written as the «UID» element, as other
    /// definitions write theirs.
    /// </summary>
    public class EMEdition : SerializableXml<EMEdition>
    {
        [XmlElement("UID")]
        public string EditionUID = "";
        public string Title = "";
        public string Author = "";
        public EMEditionOptions EMOptions = EMEditionOptions.None;

        public int Levels;
        public string Select = "";

        /// <summary>
        /// Clause FROM, whose tables and aliases the filters are written on
        /// </summary>
        public string From = "";
        public string GroupBy = "";
        public string OrderBy = "";
    }
}
