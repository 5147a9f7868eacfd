/*
 * Builds the pages of a report as lists of positioned texts, then draws a stored page on a
 * Graphics. Render takes the data and resets the pages. Each RenderNextPage call creates a page
 * and lets the base formatter fill it through BeginPage and RenderLine. Those two either only
 * measure (Evaluate) or add texts to the current page. A size in points becomes hundredths of an
 * inch as points / 72 × 100, and a line is 1.5 times that: 18.75 at 9 points, 25 at 12.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using VReport.Configuration;
using VReport.Formaters.Layout;

namespace VReport.Formaters
{
    /// <summary>
    /// Lays a report out on pages: on each page the title, the column titles, then one row per
    /// line, the keys indented by their level on the left and the values of the visible columns
    /// (and of their split keys) on the right; the page number at the bottom. Units are
    /// hundredths of an inch.
    /// </summary>
    public class PrintableFormater : VReportFormater, IPrintableFormater
    {
        private const float TitleFontSize = 12f;
        private const float IndentPerLevel = 12f;

        private readonly List<PrintablePage> _Pages = new List<PrintablePage>();
        private PrintablePage _Current;
        /// <summary>
        /// True until a data set is rendered, so RenderNextPage does nothing before Render.
        /// </summary>
        private bool _Completed = true;

        /// <summary>
        /// A4 portrait by default.
        /// </summary>
        public SizeF PageSize { get; set; } = new SizeF(827f, 1169f);

        public float Margin { get; set; } = 50f;

        /// <summary>
        /// Size of the characters of the rows, in points.
        /// </summary>
        public float FontSize { get; set; } = 9f;

        private float LineHeight
        {
            get { return FontSize / 72f * 100f * 1.5f; }
        }

        public int PageCount
        {
            get { return _Pages.Count; }
        }

        public bool Completed
        {
            get { return _Completed; }
        }

        public string GetName(CultureInfo Culture)
        {
            string name = ReportLocalizedName;
            return name != "" ? name : LoadResources.LoadPack.Translate("Edition");
        }

        /// <summary>
        /// Takes the data set and starts its pages again; they are made by RenderNextPage.
        /// </summary>
        public override void Render(DataSet DataSet)
        {
            base.Render(DataSet);
            Restart();
        }

        public void Restart()
        {
            _Pages.Clear();
            _Current = null;
            // Without a data set, the report is complete at once and no page is made.
            _Completed = ReportDataSet == null;
            BeginRender();
        }

        public bool RenderNextPage()
        {
            if (_Completed)
                return false;
            // The base RenderPage returns whether the data is used up. EndRender runs only once,
            // after the last page, and true is returned for every page made, the last one
            // included.
            _Completed = RenderPage(false);
            if (_Completed)
                EndRender();
            return true;
        }

        public PrintablePage GetPage(int PageIndex)
        {
            return _Pages[PageIndex];
        }

        public override bool RenderPage(bool Simulate)
        {
            // A simulated run only measures and adds no page; a real one sets _Current, where
            // BeginPage and RenderLine add their texts.
            if (!Simulate)
            {
                _Current = new PrintablePage(_Pages.Count + 1);
                _Pages.Add(_Current);
            }
            return base.RenderPage(Simulate);
        }

        /// <summary>
        /// The page less its margins and the line of its number.
        /// </summary>
        protected override double PageHeight
        {
            // With the defaults this is 1169 − 2 × 50 − 18.75 = 1050.25; the band below is kept
            // for the page number.
            get { return PageSize.Height - 2 * Margin - LineHeight; }
        }

        private float UsableWidth
        {
            get { return PageSize.Width - 2 * Margin; }
        }

        /// <summary>
        /// Columns shown, each visible column followed by one column per split key, with the title
        /// of each.
        /// </summary>
        private List<KeyValuePair<ColumnParameter, object>> ShownColumns()
        {
            var shown = new List<KeyValuePair<ColumnParameter, object>>();
            foreach (ColumnParameter column in ReportDataSet._ColumnsDef)
            {
                if (!column.Visible)
                    continue;
                shown.Add(new KeyValuePair<ColumnParameter, object>(column, null));
                if (column.DetailsElement != null)
                    foreach (object key in column.ExDataInfosSortedKeys)
                        shown.Add(new KeyValuePair<ColumnParameter, object>(column, key));
            }
            return shown;
        }

        private float KeyWidth(int nbColumns)
        {
            // Keys take 40% of the usable width when there are value columns, and all of it
            // otherwise: 727 × 0.4 = 290.8 on A4.
            return nbColumns == 0 ? UsableWidth : UsableWidth * 0.4f;
        }

        private void Add(string text, float x, double y, float width, float size, bool bold, StringAlignment alignment)
        {
            _Current.Texts.Add(new PrintableText(text, new RectangleF(x, (float)y, width, size / 72f * 100f * 1.5f), size, bold, alignment));
        }

        protected override double BeginPage(bool Evaluate, ref double Position)
        {
            // The height is the title line, plus one and a half body lines for the column titles,
            // plus one more line with a subtitle. At 9 points that is 25 + 28.125 = 53.125, or
            // 71.875 with a subtitle; Evaluate returns it without adding text.
            double height = TitleFontSize / 72f * 100f * 1.5f + LineHeight * 1.5;
            bool subTitle = ReportLocalizedSubName != "";
            if (subTitle)
                height += LineHeight;
            if (Evaluate)
                return height;

            double y = Margin + Position;
            Add(GetName(LoadResources.LoadPack.CurrentCulture), Margin, y, UsableWidth, TitleFontSize, true, StringAlignment.Near);
            y += TitleFontSize / 72f * 100f * 1.5f;
            if (subTitle)
            {
                Add(ReportLocalizedSubName, Margin, y, UsableWidth, FontSize, false, StringAlignment.Near);
                y += LineHeight;
            }
            var columns = ShownColumns();
            float keyWidth = KeyWidth(columns.Count);
            var keyTitles = new List<string>();
            foreach (LevelParameter level in ReportDataSet._LevelsDef)
                keyTitles.Add(level.Title);
            foreach (DetailParameter detail in ReportDataSet._DetailsDef)
                keyTitles.Add(detail.Title);
            Add(string.Join(" / ", keyTitles), Margin, y, keyWidth, FontSize, true, StringAlignment.Near);
            // Value columns share the rest of the width equally: three columns on A4 get (727 −
            // 290.8) / 3 = 145.4 each.
            float width = columns.Count == 0 ? 0 : (UsableWidth - keyWidth) / columns.Count;
            for (int i = 0; i < columns.Count; i++)
            {
                ColumnParameter column = columns[i].Key;
                // A split column is titled by its key, formatted by the column's details element.
                string title = columns[i].Value == null ? column.Title : column.DetailsElement.Format(columns[i].Value).Text;
                Add(title, Margin + keyWidth + i * width, y, width, FontSize, true, StringAlignment.Far);
            }
            // The page number sits in the line kept out of PageHeight, 1100.25 from the top on A4.
            Add(LoadResources.LoadPack.StringFormat("Page {0}", _Current.Number), Margin, PageSize.Height - Margin - LineHeight, UsableWidth, FontSize, false, StringAlignment.Far);
            return height;
        }

        protected override double RenderLine(double Position, DataSetLine Datas, bool Evaluate)
        {
            if (Evaluate)
                return LineHeight;

            double y = Margin + Position;
            // A leaf line is at the deepest level and detail; every other line, such as a
            // subtotal, is printed bold.
            bool leaf = Datas.Level == _nbLevels && Datas.DetailLevel == _nbDetails;
            VisualElementParameter keyElement = null;
            // The key comes from the detail definition on a detail line, else from the level's; a
            // line at level 0 with no detail shows no key.
            if (Datas.DetailLevel > 0)
                keyElement = ReportDataSet._DetailsDef[Datas.DetailLevel - 1];
            else if (Datas.Level > 0)
                keyElement = ReportDataSet._LevelsDef[Datas.Level - 1];
            // This is the same column list BeginPage uses, so each value falls under its own
            // title.
            var columns = ShownColumns();
            float keyWidth = KeyWidth(columns.Count);
            // Level 2 with detail 1 is indented (2 + 1 − 1) × 12 = 24; level 0 gives a negative
            // indent, which is clamped to 0.
            float indent = (Datas.Level + Datas.DetailLevel - 1) * IndentPerLevel;
            if (indent < 0)
                indent = 0;
            if (keyElement != null)
                Add(keyElement.Format(Datas.Key).Text, Margin + indent, y, keyWidth - indent, FontSize, !leaf, StringAlignment.Near);

            float width = columns.Count == 0 ? 0 : (UsableWidth - keyWidth) / columns.Count;
            for (int i = 0; i < columns.Count; i++)
            {
                ColumnParameter column = columns[i].Key;
                int index = columns[i].Value == null ? column.DataStockIndex : column.ExDataInfos[columns[i].Value].DataIndex;
                // An index outside the line's data leaves that cell empty.
                if (index < 0 || index >= Datas.ColumnsDatas.Count)
                    continue;
                FormatedValue value = columns[i].Value == null ? column.Format(Datas.ColumnsDatas[index]) : column.DetailedFormat(Datas.ColumnsDatas[index]);
                Add(value.Text, Margin + keyWidth + i * width, y, width, FontSize, !leaf, value.Alignment);
            }
            return LineHeight;
        }

        public void DrawPage(Graphics Graphics, int PageIndex)
        {
            using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
            {
                // With NoWrap and ellipsis trimming, text too long for its box is cut with "…"
                // instead of spilling over, and it is centred vertically in its line.
                format.Trimming = StringTrimming.EllipsisCharacter;
                format.LineAlignment = StringAlignment.Center;
                foreach (PrintableText text in _Pages[PageIndex].Texts)
                {
                    format.Alignment = text.Alignment;
                    // The font size is in hundredths of an inch as world units, the same units as
                    // the bounds, so text and boxes follow the same Graphics transform.
                    using (Font font = new Font(FontFamily.GenericSansSerif, text.FontSize / 72f * 100f, text.Bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.World))
                        Graphics.DrawString(text.Text, font, Brushes.Black, text.Bounds, format);
                }
            }
        }
    }
}
