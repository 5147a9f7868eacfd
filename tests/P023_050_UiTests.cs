/*
 * Shows two kinds of window and reads their controls back. The first is the internal pairing
 * window, which shows an app's URL, PIN code, fingerprint and QR code. The second is the
 * VegaGecko64 browser control, whose events and post data are checked against the GeckoWebBrowser
 * it hosts. Each test creates, shows, pumps and closes its own windows, and the WinForms
 * collection keeps these tests from running in parallel with the other classes of that collection.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using norroZo.Core;
using Xunit;

namespace RepDaemon.Tests
{
    [Collection("WinForms")]
    public class P023_050_UiTests
    {
        /// <summary>
        /// Searches the whole control tree by name. Single fails the test when the name is missing
        /// or appears more than once, and the cast fails if the control is of another type.
        /// </summary>
        static T Find<T>(Control window, string name) where T : Control
        {
            return (T)window.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// The pairing window is internal to the program: made through its constructor.
        /// </summary>
        static Form AppShowBind(MetierAppAccess app, MetierAppAccess.AppBindResponse bind)
        {
            // Passing true makes GetType throw when the type cannot be found, rather than return
            // null.
            Type type = typeof(MetierAppAccess).Assembly.GetType("Parametrage.AppAccess.AppShowBind", true);
            return (Form)Activator.CreateInstance(type, app, bind);
        }

        [Fact]
        public void AppShowBindShowsUrlPinFingerprintAndQrCode()
        {
            // The app's one AppInfo is of WebCatalogueAPI type, which is the case where the bind
            // button is expected to be visible.
            var app = new MetierAppAccess { AppsInfo = new[] { new AppInfo { Type = AppInfo.AppType.WebCatalogueAPI } } };
            app.SetAppAccessTitle("Catalogue web");
            var bind = new MetierAppAccess.AppBindResponse { URL = "https://127.0.0.1:8443/api", PinCode = "482 913", CFP = "AB : CD : EF" };
            using (Form window = AppShowBind(app, bind))
            {
                window.Show();
                UiTest.Pump(50);
                // The title is the Association prefix followed by the text given to
                // SetAppAccessTitle, here Catalogue web.
                Assert.Equal("Association Catalogue web", window.Text);
                Assert.Equal("https://127.0.0.1:8443/api", Find<Label>(window, "vLabelURL").Text);
                Assert.Equal("482 913", Find<Label>(window, "vLabelPinCode").Text);
                Assert.Equal("AB : CD : EF", Find<Label>(window, "vLabelCFP").Text);
                // A QR reader decodes the URL from the picture, which fits in its box.
                var qr = (Bitmap)Find<PictureBox>(window, "pictureBoxQrCode").Image;
                // The actual size goes into the failure message, so a failing run shows the
                // dimensions.
                Assert.True(qr.Width <= 180 && qr.Height <= 180, qr.Width + "x" + qr.Height);
                Assert.Equal("https://127.0.0.1:8443/api", new ZXing.BarcodeReader().Decode(qr)?.Text);
                Assert.True(Find<Button>(window, "vButtonBind").Visible);
                window.Close();
            }
        }

        [Fact]
        public void AppShowBindHidesTheBindButtonUnlessTheMainAppIsAWebCatalogue()
        {
            var bind = new MetierAppAccess.AppBindResponse { URL = "https://[::1]:8443/", PinCode = "1", CFP = "2" };
            // Covers an app with no AppsInfo set and an app whose only entry is of Api type; both
            // must hide the button.
            foreach (var app in new[] { new MetierAppAccess(), new MetierAppAccess { AppsInfo = new[] { new AppInfo { Type = AppInfo.AppType.Api } } } })
                using (Form window = AppShowBind(app, bind))
                {
                    window.Show();
                    UiTest.Pump(20);
                    Assert.False(Find<Button>(window, "vButtonBind").Visible);
                    window.Close();
                }
        }

        [Fact]
        public void WebBrowserOpensOnTheStandInEngine()
        {
            using (var window = new Form { ClientSize = new Size(400, 300) })
            using (var browser = new VegaGecko64.WebBrowser { Dock = DockStyle.Fill })
            {
                window.Controls.Add(browser);
                window.Show();
                Uri asked = null;
                int navigated = 0, completed = 0;
                browser.Navigating += (s, e) => asked = e.Url;
                browser.Navigated += (s, e) => navigated++;
                browser.DocumentCompleted += (s, e) => completed++;

                // The second argument is sent as post data. The asserts run straight after the
                // call with no pumping, so each event is expected to have fired synchronously,
                // exactly once.
                browser.Navigate("http://127.0.0.1:8080/fichephoto?sessionId=S1", "comapi=%7B%7D");
                Assert.Equal("http://127.0.0.1:8080/fichephoto?sessionId=S1", asked.AbsoluteUri);
                Assert.Equal(1, navigated);
                Assert.Equal(1, completed);
                // The wrapper holds exactly one GeckoWebBrowser as a child control, and the post
                // data reaches it with a form-urlencoded content type.
                var engine = browser.Controls.OfType<Gecko.GeckoWebBrowser>().Single();
                Assert.Equal("comapi=%7B%7D", engine.PostData.Data);
                Assert.Equal("application/x-www-form-urlencoded", engine.PostData.Headers["Content-Type"]);

                browser.LoadHtml("<html><head><title>Fiche photo</title></head><body></body></html>");
                Assert.Equal("Fiche photo", browser.DocumentTitle);

                // The static Cookie call stores the given session id as a SESSION_ID cookie for
                // that host on path /.
                VegaGecko64.WebBrowser.Cookie("127.0.0.1", "S2");
                Assert.Equal("S2", Gecko.CookieManager.Get("127.0.0.1", "/", "SESSION_ID"));
                window.Close();
            }
        }

        [Fact]
        public void WebBrowserNavigationCancelledByTheHostDoesNotHappen()
        {
            using (var window = new Form())
            using (var browser = new VegaGecko64.WebBrowser { Dock = DockStyle.Fill })
            {
                window.Controls.Add(browser);
                window.Show();
                int navigated = 0;
                // Setting Cancel in Navigating must stop the load: no Navigated event fires and
                // the engine's Url stays null.
                browser.Navigating += (s, e) => e.Cancel = true;
                browser.Navigated += (s, e) => navigated++;
                browser.Navigate("http://127.0.0.1:8080/");
                Assert.Equal(0, navigated);
                Assert.Null(browser.Controls.OfType<Gecko.GeckoWebBrowser>().Single().Url);
                window.Close();
            }
        }
    }
}
