// Stand-in for the WebView2 HTML viewer (WebView.WebUser over Microsoft.Web.WebView2), which is
// Windows-only: a plain WinForms WebBrowser that shows the HTML given and raises
// NavigationStarting, which may cancel, when a link is followed.
using System;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace WebView
{
    public class WebUser : UserControl
    {
        private readonly WebBrowser _Browser = new WebBrowser { Dock = DockStyle.Fill, ScriptErrorsSuppressed = true };
        private bool _Loading;

        public WebUser()
        {
            Controls.Add(_Browser);
            _Browser.Navigating += (s, e) =>
            {
                if (_Loading)
                    return;
                var args = new CoreWebView2NavigationStartingEventArgs(e.Url == null ? "" : e.Url.ToString());
                NavigationStarting?.Invoke(this, args);
                e.Cancel = args.Cancel;
            };
            _Browser.DocumentCompleted += (s, e) => _Loading = false;
        }

        /// <summary>Folder and application name the real viewer keeps its data under.</summary>
        public string Chemin { get; set; } = "";
        public string NameApp { get; set; } = "";

        /// <summary>HTML shown last.</summary>
        public string Html { get; private set; } = "";

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;

        public void NavigateHTML(string Html)
        {
            this.Html = Html ?? "";
            _Loading = true;
            _Browser.DocumentText = this.Html;
        }

        public void Print()
        {
            _Browser.Print();
        }

        public void ShowPrintUI()
        {
            _Browser.ShowPrintDialog();
        }
    }
}
