// Stand-in for the report engine's printer output (VReport.Renderer.PrintDocument): a Windows
// Forms print document that draws the formater's pages, made first, one after the other.
using VReport.Formaters;

namespace VReport.Renderer
{
    public class PrintDocument
    {
        private readonly IPrintableFormater _Formater;
        private int _Page;

        public PrintDocument(IPrintableFormater Formater)
        {
            _Formater = Formater;
            WindowsDocument = new System.Drawing.Printing.PrintDocument();
            if (Formater == null)
                return;
            WindowsDocument.DocumentName = Formater.GetName(LoadResources.LoadPack.CurrentCulture);
            WindowsDocument.BeginPrint += (s, e) =>
            {
                while (_Formater.RenderNextPage()) { }
                _Page = 0;
            };
            WindowsDocument.PrintPage += (s, e) =>
            {
                e.Graphics.TranslateTransform(-e.PageSettings.HardMarginX, -e.PageSettings.HardMarginY);
                if (_Page < _Formater.PageCount)
                    _Formater.DrawPage(e.Graphics, _Page);
                _Page++;
                e.HasMorePages = _Page < _Formater.PageCount;
            };
        }

        public System.Drawing.Printing.PrintDocument WindowsDocument { get; private set; }
    }
}
