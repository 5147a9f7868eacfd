using System.Drawing;
using System.Globalization;
using VReport.Formaters.Layout;

namespace VReport.Formaters
{
    /// <summary>
    /// A formater that lays a report out on pages, which are made one at a time and can be drawn
    /// on screen, on a printer or into a file.
    /// </summary>
    public interface IPrintableFormater
    {
        /// <summary>
        /// Name of the report in the given culture.
        /// </summary>
        string GetName(CultureInfo Culture);

        /// <summary>
        /// Size of a page, in hundredths of an inch.
        /// </summary>
        SizeF PageSize { get; }

        /// <summary>
        /// Number of pages made so far.
        /// </summary>
        int PageCount { get; }

        /// <summary>
        /// True once every page is made.
        /// </summary>
        bool Completed { get; }

        /// <summary>
        /// Forgets the pages made and starts again from the first line.
        /// </summary>
        void Restart();

        /// <summary>
        /// Makes the next page.
        /// </summary>
        /// <returns>False when every page was already made</returns>
        bool RenderNextPage();

        PrintablePage GetPage(int PageIndex);

        /// <summary>
        /// Draws a page on a surface whose unit is the hundredth of an inch.
        /// </summary>
        void DrawPage(Graphics Graphics, int PageIndex);
    }
}
