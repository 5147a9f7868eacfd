// Stand-in for the arguments of the analysis task of the ManagedReports report engine
// (ManagedReports.Cron.CronArgsMReport), whose engine is not part of the shipped source.
using System.Drawing;
using System.Xml.Serialization;
using TemplateObjet;
using VReport.Configuration;
using VReport.Constantes;
using VReport.Formaters;

namespace ManagedReports.Cron
{
    /// <summary>
    /// Arguments de la tâche «Générer une analyse» (TachesCron.MReport): which definition, its
    /// filters, in which culture, which files (PDF, CSV) and the message that carries them.
    /// </summary>
    public class CronArgsMReport : SerializableXml<CronArgsMReport>
    {
        /// <summary>
        /// Définition (uid or number) of the analysis or report
        /// </summary>
        public string NoEdition = "";

        /// <summary>
        /// Culture du rendu, as an IETF tag («fr-FR»)
        /// </summary>
        public string RenderCultureCode = "fr-FR";

        /// <summary>
        /// Filtre de l'utilisateur (XML), and the one the analysis is compared with ("" none)
        /// </summary>
        public string Filters = "";
        public string ComparativeFilters = "";

        public bool ExportPDF = true;
        public bool ExportCSV;
        public bool DontSendIfEmpty;

        /// <summary>
        /// Options switched on in the report
        /// </summary>
        public ReportOptions Options = ReportOptions.None;

        /// <summary>
        /// Pages en paysage
        /// </summary>
        public bool Paysage;

        /// <summary>
        /// Options of a report (Category.Report), as XML; "" for none
        /// </summary>
        public string CustomReportXMLOptions = "";
        public bool DrawOptionFax;

        public MReportMessage MsgOut = new MReportMessage();

        [XmlIgnore]
        public readonly MReportMsgSanitizer MsgSanitizer = new MReportMsgSanitizer();

        /// <summary>
        /// Switches on the task's options in the report.
        /// </summary>
        public void ApplyOptions(ReportParameter Report)
        {
            Report.Options |= Options;
        }

        /// <summary>
        /// Page settings of the PDF: landscape pages when asked.
        /// </summary>
        public void AdvFormat(VReport.Renderer.PDF Pdf, PrintableFormater Formater)
        {
            if (Paysage && Formater.PageSize.Width < Formater.PageSize.Height)
                Formater.PageSize = new SizeF(Formater.PageSize.Height, Formater.PageSize.Width);
        }
    }
}
