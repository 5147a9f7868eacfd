/*
 * Renders a report table as HTML, one call at a time. A call to Render with null writes the header
 * row, and every later call writes one body row for a line. Each row starts with one cell per
 * level and one per detail, all blank except the one cell that holds the line's key. Then come the
 * visible columns, each followed by one cell per sorted split key. Header and body walk the same
 * definitions in the same order, so every row has the same number of cells as the header.
 */
using System.IO;
using System.Net;
using VReport.Configuration;

namespace VReport.Formaters.PrintableUtils.HTML
{
    /// <summary>
    /// Writes a report's table as HTML: the row of titles, then one row per line with its key in
    /// the cell of its level and the values of the visible columns (and of their split keys).
    /// </summary>
    public class HTMLLayout
    {
        private readonly TextWriter _Writer;
        private readonly DataSet _DataSet;

        public HTMLLayout(TextWriter Writer, DataSet DataSet)
        {
            _Writer = Writer;
            _DataSet = DataSet;
        }

        /// <summary>
        /// Writes the row of a line; a null line writes the head of the table.
        /// </summary>
        public void Render(DataSetLine Line)
        {
            if (Line == null)
            {
                _Writer.Write("<thead><tr>");
                foreach (LevelParameter level in _DataSet._LevelsDef)
                    Cell("th", level.Title);
                foreach (DetailParameter detail in _DataSet._DetailsDef)
                    Cell("th", detail.Title);
                foreach (ColumnParameter column in _DataSet._ColumnsDef)
                {
                    if (!column.Visible)
                        continue;
                    Cell("th", column.Title);
                    // The header writes one extra title per split key, in the order of
                    // ExDataInfosSortedKeys. The body loop reads the same keys in the same order,
                    // so each value lands under its title.
                    if (column.DetailsElement != null)
                        foreach (object key in column.ExDataInfosSortedKeys)
                            Cell("th", column.DetailsElement.Format(key).Text);
                }
                _Writer.WriteLine("</tr></thead>");
                return;
            }

            // Chooses the one cell that gets the key. Example with 2 levels: a line at Level 2
            // with DetailLevel 0 uses cell 1, and a line with DetailLevel 3 uses cell 2 + 3 - 1 =
            // 4, after all the level cells.
            int keyColumn = Line.DetailLevel > 0 ? _DataSet._LevelsDef.Count + Line.DetailLevel - 1 : Line.Level - 1;
            // The row class combines level and detail depth. For example, Level 2 with DetailLevel
            // 1 gives class 'level3'.
            _Writer.Write("<tr class='level{0}'>", Line.Level + Line.DetailLevel);
            // Walks every level and detail cell so the row matches the header width, even though
            // only keyColumn gets text.
            for (int i = 0; i < _DataSet._LevelsDef.Count + _DataSet._DetailsDef.Count; i++)
            {
                if (i != keyColumn)
                    Cell("td", "");
                else if (Line.DetailLevel > 0)
                    Cell("td", _DataSet._DetailsDef[Line.DetailLevel - 1].Format(Line.Key).Text);
                else
                    Cell("td", _DataSet._LevelsDef[Line.Level - 1].Format(Line.Key).Text);
            }
            foreach (ColumnParameter column in _DataSet._ColumnsDef)
            {
                if (!column.Visible)
                    continue;
                // A column whose data index is missing from the line still writes an empty cell,
                // which keeps the cells aligned with the header.
                Cell("td", Value(Line, column.DataStockIndex, column));
                if (column.DetailsElement != null)
                    foreach (object key in column.ExDataInfosSortedKeys)
                        Cell("td", Value(Line, column.ExDataInfos[key].DataIndex, column));
            }
            _Writer.WriteLine("</tr>");
        }

        private static string Value(DataSetLine line, int index, ColumnParameter column)
        {
            // An index that is negative or past the end of ColumnsDatas yields an empty string
            // rather than throwing.
            if (index < 0 || index >= line.ColumnsDatas.Count)
                return "";
            return column.Format(line.ColumnsDatas[index]).Text;
        }

        private void Cell(string tag, string text)
        {
            // Only the text is HTML-encoded. The tag is always one of the fixed strings "th" or
            // "td" passed by Render.
            _Writer.Write("<{0}>{1}</{0}>", tag, WebUtility.HtmlEncode(text));
        }
    }
}
