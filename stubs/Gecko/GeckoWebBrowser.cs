// Stand-in for GeckoFX (the embedded Firefox engine of 050_VegaGecko64), which no package
// registry serves: a no-op engine, so the program runs under Mono without starting a browser.
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Gecko.Events;
using Gecko.IO;

namespace Gecko
{
    /// <summary>
    /// The browser control. It loads nothing: a navigation is announced (Navigating, which a
    /// handler may cancel), recorded in History and Url with the data posted, then reported
    /// done (Navigated, DocumentCompleted); an address that is not absolute raises
    /// NavigationError instead. LoadHtml keeps the HTML and takes its title. The control shows
    /// the current address.
    /// </summary>
    public class GeckoWebBrowser : Control
    {
        public event EventHandler<GeckoNavigatingEventArgs> Navigating;
        public event EventHandler<GeckoNavigatedEventArgs> Navigated;
        public event EventHandler<GeckoNavigatingEventArgs> FrameNavigating;
        public event EventHandler DocumentTitleChanged;
        public event EventHandler<DomMouseEventArgs> DomMouseScroll;
        public event EventHandler<GeckoNavigationErrorEventArgs> NavigationError;
        public event EventHandler<GeckoNSSErrorEventArgs> NSSError;
        public event EventHandler<GeckoDocumentCompletedEventArgs> DocumentCompleted;

        public GeckoWebBrowser()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public GeckoSessionHistory History { get; } = new GeckoSessionHistory();

        /// <summary>
        /// Address of the last navigation, null before any.
        /// </summary>
        public Uri Url { get; private set; }

        /// <summary>
        /// Data posted with the last navigation, null when none was.
        /// </summary>
        public MimeInputStream PostData { get; private set; }

        public GeckoDocument Document { get; private set; } = new GeckoDocument("", "");

        public string DocumentTitle { get { return Document.Title; } }

        /// <summary>
        /// True when the engine's own context menu is not shown.
        /// </summary>
        public bool NoDefaultContextMenu { get; set; }

        public void Navigate(string Url)
        {
            Navigate(Url, GeckoLoadFlags.None, null, null);
        }

        public void Navigate(string Url, GeckoLoadFlags LoadFlags, string Referrer, MimeInputStream PostData)
        {
            Uri uri;
            if (!Uri.TryCreate(Url, UriKind.Absolute, out uri))
            {
                NavigationError?.Invoke(this, new GeckoNavigationErrorEventArgs(Url, "Adresse invalide"));
                return;
            }
            var navigating = new GeckoNavigatingEventArgs(uri);
            Navigating?.Invoke(this, navigating);
            if (navigating.Cancel)
                return;
            this.Url = uri;
            this.PostData = PostData;
            History.Entries.Add(uri);
            Document = new GeckoDocument("", "");
            Invalidate();
            Navigated?.Invoke(this, new GeckoNavigatedEventArgs(uri));
            DocumentTitleChanged?.Invoke(this, EventArgs.Empty);
            DocumentCompleted?.Invoke(this, new GeckoDocumentCompletedEventArgs(uri));
        }

        public void LoadHtml(string Html)
        {
            Match title = Regex.Match(Html ?? "", "<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Document = new GeckoDocument(Html, title.Success ? title.Groups[1].Value.Trim() : "");
            Invalidate();
            DocumentTitleChanged?.Invoke(this, EventArgs.Empty);
            DocumentCompleted?.Invoke(this, new GeckoDocumentCompletedEventArgs(new Uri("about:blank")));
        }

        public void Stop()
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.Clear(BackColor);
            string text = Url != null ? Url.AbsoluteUri : DocumentTitle;
            TextRenderer.DrawText(e.Graphics, text, Font, ClientRectangle, SystemColors.GrayText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }
    }
}
