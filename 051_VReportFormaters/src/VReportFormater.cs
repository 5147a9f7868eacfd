using System;
using System.Collections.Generic;
using System.Linq;

namespace VReport.Formaters
{
    /// <summary>
    /// Base of the formaters that turn a report's data set into an output (printable pages, CSV,
    /// HTML). The lines are given page by page: each page starts with BeginPage, then gets lines
    /// while they fit in PageHeight. Each line is first measured (Evaluate true), then drawn
    /// (Evaluate false) unless the page is only simulated.
    /// </summary>
    public abstract class VReportFormater
    {
        /// <summary>
        /// Settings that the preview window shows above the pages, for the user to change.
        /// </summary>
        public readonly List<ReportFormaterPreviewAction> PreviewActions = new List<ReportFormaterPreviewAction>();

        /// <summary>
        /// The data set being rendered; null before Render.
        /// </summary>
        public DataSet ReportDataSet { get; protected set; }

        protected int _nbLevels;
        protected int _nbDetails;

        private List<DataSetLine> _Lines = new List<DataSetLine>();
        private int _NextLine;

        public virtual string ReportLocalizedName
        {
            get { return ReportDataSet == null ? "" : LoadResources.LoadPack.Translate(ReportDataSet.Title); }
        }

        public virtual string ReportLocalizedSubName
        {
            get { return ReportDataSet == null ? "" : LoadResources.LoadPack.Translate(ReportDataSet.SubTitle); }
        }

        /// <summary>
        /// Takes the data set to render and goes back to its first line; derived formaters then
        /// write it.
        /// </summary>
        public virtual void Render(DataSet DataSet)
        {
            if (DataSet == null)
                throw new ArgumentNullException("DataSet");
            ReportDataSet = DataSet;
            _nbLevels = DataSet._LevelsDef.Count;
            _nbDetails = DataSet._DetailsDef.Count;
            _Lines = DataSet.Lines.ToList();
            _NextLine = 0;
        }

        /// <summary>
        /// Starts a rendering from the first line.
        /// </summary>
        protected virtual void BeginRender()
        {
            _NextLine = 0;
        }

        protected virtual void EndRender()
        {
        }

        /// <summary>
        /// Height available for the lines of a page, in the unit RenderLine measures with; no
        /// limit by default, so that all lines go on one page.
        /// </summary>
        protected virtual double PageHeight
        {
            get { return double.PositiveInfinity; }
        }

        /// <summary>
        /// Renders the next page; Simulate only walks the lines. A line that does not fit goes on
        /// the next page, unless it is the first of its page.
        /// </summary>
        /// <returns>True once the last line is rendered</returns>
        public virtual bool RenderPage(bool Simulate)
        {
            double position = 0;
            position += BeginPage(Simulate, ref position);
            int onPage = 0;
            while (_NextLine < _Lines.Count)
            {
                DataSetLine line = _Lines[_NextLine];
                double height = RenderLine(position, line, true);
                if (onPage > 0 && position + height > PageHeight)
                    break;
                if (!Simulate)
                    RenderLine(position, line, false);
                position += height;
                onPage++;
                _NextLine++;
            }
            return _NextLine >= _Lines.Count;
        }

        /// <summary>
        /// Starts a page; Evaluate only measures.
        /// </summary>
        /// <returns>The height the start of the page takes</returns>
        protected virtual double BeginPage(bool Evaluate, ref double Position)
        {
            return 0;
        }

        /// <summary>
        /// Renders one line at Position; Evaluate only measures.
        /// </summary>
        /// <returns>The height the line takes</returns>
        protected abstract double RenderLine(double Position, DataSetLine Datas, bool Evaluate);
    }
}
