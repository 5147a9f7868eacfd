// Stand-in for the label-sheet engine's label format (VReport.Etiquette): the label type, the
// printer it prefers (part of a printer name, "" for any) and its paper (a paper size name, ""
// for the printer's own).
using System.Drawing.Printing;

namespace VReport.Etiquette
{
    public class FormatEtiquette
    {
        public string Nom = "";
        public string PreferredPrinterName = "";
        public string PreferredPaperName = "";

        /// <summary>
        /// The printer's paper whose name contains PreferredPaperName, ignoring case; null when
        /// none is preferred or the printer has none such.
        /// </summary>
        public PaperSize ResolvePreferredPaperSize(PrinterSettings Settings)
        {
            if (string.IsNullOrEmpty(PreferredPaperName) || Settings == null || !Settings.IsValid)
                return null;
            foreach (PaperSize size in Settings.PaperSizes)
                if (size.PaperName != null && size.PaperName.ToLower().Contains(PreferredPaperName.ToLower()))
                    return size;
            return null;
        }
    }
}
