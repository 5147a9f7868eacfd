// Stand-in for the exception of the ManagedReports analysis engine (ManagedReports
// .MultiMoneyReportException), whose engine is not part of the shipped source.
using System;

namespace ManagedReports
{
    /// <summary>
    /// Raised when an analysis would add up amounts of several currencies: it must be computed
    /// once per currency. The stand-in engine, which does not convert currencies, raises it when
    /// the stores of the filter use several and no currency is given.
    /// </summary>
    public class MultiMoneyReportException : Exception
    {
        public MultiMoneyReportException()
            : base(LoadResources.LoadPack.Translate("L'analyse porte sur plusieurs monnaies"))
        {
        }
    }
}
