// Stand-in for the WebView2 navigation event arguments (Microsoft.Web.WebView2.Core), which are
// Windows-only: the address followed and whether the handler cancels it.
namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2NavigationStartingEventArgs : System.EventArgs
    {
        public CoreWebView2NavigationStartingEventArgs(string Uri)
        {
            this.Uri = Uri;
        }

        public string Uri { get; private set; }

        public bool Cancel { get; set; }
    }
}
