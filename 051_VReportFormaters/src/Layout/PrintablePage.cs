using System.Collections.Generic;

namespace VReport.Formaters.Layout
{
    /// <summary>
    /// A page made by a printable formater: the texts placed on it.
    /// </summary>
    public class PrintablePage
    {
        /// <summary>
        /// Number of the page, from 1.
        /// </summary>
        public readonly int Number;

        public readonly List<PrintableText> Texts = new List<PrintableText>();

        public PrintablePage(int Number)
        {
            this.Number = Number;
        }
    }
}
