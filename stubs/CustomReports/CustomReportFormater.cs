// Stand-in for the laid-out report of the CustomReports engine, whose engine is not part of the
// shipped source.
using System.Collections.Generic;
using VReport.Formaters;

namespace CustomReports
{
    /// <summary>
    /// Rapport mis en page, ready for the PDF renderer, with the drawing options it is given
    /// («fax»...); the stand-in lays every report out the same way whatever they are.
    /// </summary>
    public class CustomReportFormater : PrintableFormater
    {
        public readonly Dictionary<string, object> ReportOptions = new Dictionary<string, object>();

        public void SetReportOption(string Name, object Value)
        {
            ReportOptions[Name] = Value;
        }
    }
}
