// Stand-in for the options of a report of the CustomReports engine (CustomReports
// .CustomReportOptions), whose engine is not part of the shipped source.
using TemplateObjet;

namespace CustomReports
{
    /// <summary>
    /// Options d'un rapport : the filter (XML) its rows are chosen with; "" for none.
    /// </summary>
    public class CustomReportOptions : SerializableXml<CustomReportOptions>
    {
        public string Filter = "";
    }
}
