using CronDesigner.LocalControls;
using TemplateObjet;

namespace piu_Gueltes
{
    /// <summary>
    /// Options of the incentive-results task: the report (filter, formats, delivery) and the
    /// results' layout.
    /// </summary>
    public class CronArgsGueltes : SerializableXml<CronArgsGueltes>
    {
        public CronReportOptions ReportOptions;
        public ResultsGueltesOptions GueltesOptions = new ResultsGueltesOptions();
    }
}
