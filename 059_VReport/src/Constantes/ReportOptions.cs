using System;

namespace VReport.Constantes
{
    /// <summary>
    /// Options d'affichage d'un rapport : no evolution ratios on multiples, the tags of the
    /// columns, the number of sale tickets. Carried by the report; the formatters of this part
    /// show every report the same way.
    /// </summary>
    [Flags]
    public enum ReportOptions
    {
        None = 0,
        NoEvolutionMultiples = 1,
        ShowColums_Tags = 2,
        ShowSaleTicketsCount = 4,
    }
}
