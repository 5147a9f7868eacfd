using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using LoadResources;
using MelnoBex;
using TemplateObjet;
using VReport.Formaters;

namespace VReport.Gestion.Impression
{
    /// <summary>
    /// Shows the pages of a printable formater one at a time, zoomed to fit the page, its width or
    /// a chosen scale, and prints or exports them. Pages are made when the control is shown, all
    /// at once with PreGeneratePages, otherwise as the user moves forward.
    /// </summary>
    public class VPreviewControl : VUserControl
    {
        /// <summary>
        /// Display options that the preview window keeps for the user.
        /// </summary>
        public class SaveableOptions : SerializableXml<SaveableOptions>
        {
            /// <summary>
            /// True to zoom by AutoZoomMode, false to use Zoom.
            /// </summary>
            public bool AutoZoom = true;

            public EnumAutoZoomMode AutoZoomMode = EnumAutoZoomMode.FitWidth;

            /// <summary>
            /// Scale used when AutoZoom is off, 1 for the real size.
            /// </summary>
            public float Zoom = 1f;
        }

        private const int Gap = 10;
        private const float ZoomStep = 1.25f;
        private const float ZoomMin = 0.1f;
        private const float ZoomMax = 8f;

        private IPrintableFormater _Formater;
        private SaveableOptions _Options = new SaveableOptions();
        private bool _PreGeneratePages;
        private bool _PageBorder = true;
        private bool _RefreshPending;
        private int _CurrentPage;
        private int _PrintPage;

        /// <summary>
        /// Raised when the page shown changes.
        /// </summary>
        public event EventHandler ChangeCurrentPage;

        /// <summary>
        /// Raised when the pages were made again or more pages were made.
        /// </summary>
        public event EventHandler AfterRefresh;

        public VPreviewControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            AutoScroll = true;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IPrintableFormater Formater
        {
            get { return _Formater; }
            set
            {
                _Formater = value;
                InvalidatePreview();
            }
        }

        [Browsable(false)]
        public SaveableOptions Options
        {
            get { return _Options; }
            set
            {
                _Options = value ?? new SaveableOptions();
                UpdateScroll();
                Invalidate();
            }
        }

        [Description("Dessine le bord des pages")]
        [Category("Apparence")]
        [DefaultValue(true)]
        public bool PageBorder
        {
            get { return _PageBorder; }
            set { _PageBorder = value; Invalidate(); }
        }

        [Description("Génère toutes les pages avant de les montrer")]
        [Category("Comportement")]
        [DefaultValue(false)]
        public bool PreGeneratePages
        {
            get { return _PreGeneratePages; }
            set
            {
                _PreGeneratePages = value;
                if (value && _Formater != null && !_Formater.Completed && IsHandleCreated)
                {
                    while (_Formater.RenderNextPage()) { }
                    OnAfterRefresh();
                }
            }
        }

        /// <summary>
        /// Index of the page shown, from 0.
        /// </summary>
        [Browsable(false)]
        public int CurrentPage
        {
            get { return _CurrentPage; }
        }

        /// <summary>
        /// Number of pages the user can reach: the pages made, and one more while pages remain to
        /// be made.
        /// </summary>
        [Browsable(false)]
        public int LengthPage
        {
            get
            {
                if (_Formater == null)
                    return 0;
                return _Formater.PageCount + (_Formater.Completed ? 0 : 1);
            }
        }

        /// <summary>
        /// Makes the pages again, for instance after a setting of the formater changed, and goes
        /// back to the first page. Before the control is shown, this waits until it is.
        /// </summary>
        public void InvalidatePreview()
        {
            if (!IsHandleCreated)
            {
                _RefreshPending = true;
                return;
            }
            _RefreshPending = false;
            int old = _CurrentPage;
            _CurrentPage = 0;
            if (_Formater != null)
            {
                _Formater.Restart();
                _Formater.RenderNextPage();
                if (_PreGeneratePages)
                    while (_Formater.RenderNextPage()) { }
            }
            UpdateScroll();
            Invalidate();
            OnAfterRefresh();
            if (old != 0)
                OnChangeCurrentPage();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (_RefreshPending)
                InvalidatePreview();
        }

        /// <summary>
        /// Shows the page of that index, making the pages up to it; an index past the last page
        /// shows the last one, a negative index the first one.
        /// </summary>
        public void SetToPage(int Page)
        {
            if (_Formater == null)
                return;
            int count = _Formater.PageCount;
            while (Page >= _Formater.PageCount && _Formater.RenderNextPage()) { }
            Page = Math.Max(0, Math.Min(Page, _Formater.PageCount - 1));
            if (count != _Formater.PageCount)
                OnAfterRefresh();
            if (Page != _CurrentPage)
            {
                _CurrentPage = Page;
                AutoScrollPosition = Point.Empty;
                Invalidate();
                OnChangeCurrentPage();
            }
        }

        private void OnAfterRefresh()
        {
            if (AfterRefresh != null)
                AfterRefresh(this, EventArgs.Empty);
        }

        private void OnChangeCurrentPage()
        {
            if (ChangeCurrentPage != null)
                ChangeCurrentPage(this, EventArgs.Empty);
        }

        public void ZoomIn()
        {
            SetZoom(Scale() * ZoomStep / PixelsPerUnit());
        }

        public void ZoomOut()
        {
            SetZoom(Scale() / ZoomStep / PixelsPerUnit());
        }

        private void SetZoom(float zoom)
        {
            _Options.AutoZoom = false;
            _Options.Zoom = Math.Max(ZoomMin, Math.Min(ZoomMax, zoom));
            UpdateScroll();
            Invalidate();
        }

        private void SetAutoZoom(EnumAutoZoomMode mode)
        {
            _Options.AutoZoom = true;
            _Options.AutoZoomMode = mode;
            UpdateScroll();
            Invalidate();
        }

        /// <summary>
        /// Menu of the zoom modes, shown at the given point of the control.
        /// </summary>
        public void ShowMenuOptions(Control Control, Point Position)
        {
            VContextMenu menu = new VContextMenu();
            VMenuItem all = new VMenuItem(LoadPack.Translate("Page entière"), (s, e) => SetAutoZoom(EnumAutoZoomMode.FitAll));
            all.Checked = _Options.AutoZoom && _Options.AutoZoomMode == EnumAutoZoomMode.FitAll;
            VMenuItem width = new VMenuItem(LoadPack.Translate("Largeur de page"), (s, e) => SetAutoZoom(EnumAutoZoomMode.FitWidth));
            width.Checked = _Options.AutoZoom && _Options.AutoZoomMode == EnumAutoZoomMode.FitWidth;
            VMenuItem real = new VMenuItem(LoadPack.Translate("Taille réelle"), (s, e) => SetZoom(1f));
            real.Checked = !_Options.AutoZoom && _Options.Zoom == 1f;
            menu.MenuItems.AddRange(new VMenuItem[] { all, width, real });
            menu.Show(Control, Position);
        }

        /// <summary>
        /// Screen pixels per hundredth of an inch at the real size.
        /// </summary>
        private float PixelsPerUnit()
        {
            using (Graphics g = CreateGraphics())
                return g.DpiX / 100f;
        }

        /// <summary>
        /// Screen pixels per hundredth of an inch of the page at the current zoom.
        /// </summary>
        private float Scale()
        {
            if (_Formater == null || !_Options.AutoZoom)
                return _Options.Zoom * PixelsPerUnit();
            SizeF page = _Formater.PageSize;
            float byWidth = Math.Max(1, ClientSize.Width - 2 * Gap) / page.Width;
            if (_Options.AutoZoomMode == EnumAutoZoomMode.FitWidth)
                return byWidth;
            return Math.Min(byWidth, Math.Max(1, ClientSize.Height - 2 * Gap) / page.Height);
        }

        private void UpdateScroll()
        {
            if (_Formater == null || !IsHandleCreated)
                return;
            float scale = Scale();
            // A page zoomed to fit never needs the horizontal scroll bar.
            int width = _Options.AutoZoom ? 0 : (int)(_Formater.PageSize.Width * scale) + 2 * Gap;
            AutoScrollMinSize = new Size(width, (int)(_Formater.PageSize.Height * scale) + 2 * Gap);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateScroll();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(SystemColors.AppWorkspace);
            if (_Formater == null || _CurrentPage >= _Formater.PageCount)
                return;
            float scale = Scale();
            SizeF page = _Formater.PageSize;
            float width = page.Width * scale;
            float left = Math.Max(Gap, (ClientSize.Width - width) / 2) + AutoScrollPosition.X;
            float top = Gap + AutoScrollPosition.Y;
            e.Graphics.TranslateTransform(left, top);
            e.Graphics.ScaleTransform(scale, scale);
            e.Graphics.FillRectangle(Brushes.White, 0, 0, page.Width, page.Height);
            if (_PageBorder)
                using (Pen pen = new Pen(Color.Black, 1f / scale))
                    e.Graphics.DrawRectangle(pen, 0, 0, page.Width, page.Height);
            _Formater.DrawPage(e.Graphics, _CurrentPage);
        }

        /// <summary>
        /// Asks the user for a file to export to.
        /// </summary>
        /// <returns>The file chosen, or "" when the user gave up</returns>
        public string ChooseFileExport(string Extension, string Description)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.DefaultExt = Extension;
                dialog.Filter = Description + " (*." + Extension + ")|*." + Extension;
                dialog.FileName = _Formater == null ? "" : _Formater.GetName(LoadPack.CurrentCulture);
                return dialog.ShowDialog(FindForm()) == DialogResult.OK ? dialog.FileName : "";
            }
        }

        public void ExportToPDF(string FileName)
        {
            if (_Formater != null)
                new global::VReport.Renderer.PDF(_Formater).Render(null, Parametre.CurrentUser.Params, FileName, "");
        }

        /// <summary>
        /// True when the formater holds a data set, which is what the CSV export writes.
        /// </summary>
        public bool SupportCSVExportation()
        {
            VReportFormater formater = _Formater as VReportFormater;
            return formater != null && formater.ReportDataSet != null;
        }

        /// <summary>
        /// Writes the data set with the user's separators.
        /// </summary>
        public void ExportToCSV(string FileName)
        {
            if (!SupportCSVExportation())
                throw new NotSupportedException(LoadPack.Translate("Cette édition ne peut pas être exportée en CSV"));
            new CSVFormater(FileName, Parametre.CurrentUser.Params).Render(((VReportFormater)_Formater).ReportDataSet);
        }

        /// <summary>
        /// Prints every page after the user chose the printer.
        /// </summary>
        public void AskPrint()
        {
            using (PrintDocument document = CreatePrintDocument())
            using (PrintDialog dialog = new PrintDialog())
            {
                dialog.Document = document;
                dialog.UseEXDialog = true;
                if (dialog.ShowDialog(FindForm()) == DialogResult.OK)
                    document.Print();
            }
        }

        /// <summary>
        /// Prints every page on the default printer.
        /// </summary>
        public void AskPrintDirect()
        {
            using (PrintDocument document = CreatePrintDocument())
                document.Print();
        }

        private PrintDocument CreatePrintDocument()
        {
            PrintDocument document = new PrintDocument();
            if (_Formater == null)
                return document;
            document.DocumentName = _Formater.GetName(LoadPack.CurrentCulture);
            document.BeginPrint += (s, e) =>
            {
                while (_Formater.RenderNextPage()) { }
                _PrintPage = 0;
            };
            document.PrintPage += (s, e) =>
            {
                // The printer's page unit is the hundredth of an inch, the formater's unit.
                e.Graphics.TranslateTransform(-e.PageSettings.HardMarginX, -e.PageSettings.HardMarginY);
                if (_PrintPage < _Formater.PageCount)
                    _Formater.DrawPage(e.Graphics, _PrintPage);
                _PrintPage++;
                e.HasMorePages = _PrintPage < _Formater.PageCount;
            };
            return document;
        }
    }
}
