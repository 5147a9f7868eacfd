using VReport.Constantes;

namespace VReport.Configuration
{
    /// <summary>
    /// Réglages d'un rapport
    /// </summary>
    public class ReportParameter
    {
        public ReportOptions Options { get; set; } = ReportOptions.None;
    }
}
