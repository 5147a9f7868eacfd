/*
 * Hosts one Gecko browser engine inside a WinForms user control and re-raises its navigation,
 * title, error and completion events as the control's own events. A static initializer starts the
 * XPCOM runtime once per process. It picks the 64-bit or 32-bit engine folder from the pointer
 * size, and if the first start fails it runs the matching runtime installer. Each control creates
 * one GeckoWebBrowser and registers it in a shared dictionary guarded by a lock. It unregisters
 * and disposes that browser when the control is disposed. A twenty-minute timer, and a history
 * count above ten in Navigate, both ask the engine to minimize its heap.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TemplateObjet;
using MelnoBex;
using Gecko;
using Gecko.Events;
using Gecko.IO;
using Parametre;

namespace VegaGecko64
{
    /// <summary>
    /// Represents the <see cref="WebBrowser"/> control.
    /// </summary>
    public class WebBrowser : VUserControl
    {
        private DateTime start = DateTime.UtcNow;
        private ContextMenuStrip contextMenuStrip1;
        private IContainer components;
        private ToolStripMenuItem dansLeNavigateurToolStripMenuItem;
        private GeckoWebBrowser _GeckoWebBrowser;
        /// <summary>
        /// Created in the constructor and released in PurgeObject; each tick calls Purge.
        /// </summary>
        private VTimer vMemoryPurge;

        /// <summary>
        /// Skipped in design mode. IntPtr.Size is 8 in a 64-bit process, which selects the
        /// Firefox64 folder; otherwise the Firefox folder is used. It always returns true, so it
        /// can seed the static init field.
        /// </summary>
        internal static bool Init()
        {
            if (!Params.DesignMode)
            {
                if (IntPtr.Size == 8)
                {
                    try
                    {
                        Xpcom.Initialize("Firefox64");
                    }
                    catch
                    {
                        // On failure, the user is told a component is missing, the x64
                        // redistributable in the engine folder runs and is awaited, and
                        // initialization is retried once. A second failure is not caught here and
                        // escapes the static initializer.
                        MessageBox.Show("Il manque un composant sur votre machine. Le programme va vous proposer de l'installer");
                        var proc = new Process();
                        var procinfo = new ProcessStartInfo();
                        procinfo.FileName = ".\\Firefox64\\vc_redist.x64.exe";
                        procinfo.CreateNoWindow = true;
                        proc.StartInfo = procinfo;
                        proc.Start();
                        proc.WaitForExit();
                        Xpcom.Initialize("Firefox64");
                    }
                }
                else
                {
                    try
                    {
                        Xpcom.Initialize("Firefox");
                    }
                    catch
                    {
                        // Same recovery path as the 64-bit branch, using the x86 redistributable
                        // from the Firefox folder.
                        MessageBox.Show("Il manque un composant sur votre machine. Le programme va vous proposer de l'installer");
                        var proc = new Process();
                        var procinfo = new ProcessStartInfo();
                        procinfo.FileName = ".\\Firefox\\vc_redist.x86.exe";
                        procinfo.CreateNoWindow = true;
                        proc.StartInfo = procinfo;
                        proc.Start();
                        proc.WaitForExit();
                        Xpcom.Initialize("Firefox");
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Static initializer, so Init runs once before the type is first used; Cookie checks this
        /// flag.
        /// </summary>
        internal static bool init = Init();

        /// <summary>
        /// Every live engine created by a control, each mapped to true. PurgeObject disposes a
        /// browser only if it is found here, so each browser is disposed at most once.
        /// </summary>
        private static Dictionary<GeckoWebBrowser, bool> _StaticGeckoWebBrowsers = new Dictionary<GeckoWebBrowser, bool>();
        private static object _lock = new object();
        /// <summary>
        /// Counts the controls ever constructed and is never decremented, so the first control gets
        /// cpt 1 and the second gets cpt 2.
        /// </summary>
        private static int max = 0;

        public event EventHandler<WebBrowserNavigatingEventArgs> Navigating;
        public event EventHandler<EventArgs> Navigated;
        public event EventHandler<EventArgs> FrameNavigating;
        public event EventHandler<EventArgs> NavigationError;

        public event EventHandler<EventArgs> DocumentTitleChanged;
        public event EventHandler<EventArgs> DocumentCompleted;
        /// <summary>
        /// Initializes a new instance of the <see cref="WebBrowser"/> class.
        /// </summary>
        public WebBrowser()
        {
            InitializeComponent();
            BackColor = Color.White;
            ForeColor = Color.White;
            lock (_lock)
            {
                cpt = (max = (max + 1));
            }
            // Must follow InitializeComponent, because InitGeckoWebBrowser attaches
            // contextMenuStrip1 to the new engine.
            InitGeckoWebBrowser();
            vMemoryPurge = new VTimer();
            vMemoryPurge.Enabled = true;
            // 1000 × 60 × 20 = 1,200,000 ms, which is twenty minutes between purges.
            vMemoryPurge.Interval = 1000 * 60 * 20;
            vMemoryPurge.Tick += new EventHandler(VMemoryPurge_Tick);
        }

        private void VMemoryPurge_Tick(object sender, EventArgs e)
        {
            Purge();
        }

        private string _url = "";

        /// <summary>
        /// Passes false, so only the base cleanup runs; the engine and the timer are released only
        /// by an explicit Dispose.
        /// </summary>
        ~WebBrowser()
        {
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                PurgeObject();
            }
        }

        /// <summary>
        /// Detaches the engine from the control first. It then unregisters and disposes it under
        /// the same lock that guards creation, and nulls the field so Navigate and Purge become
        /// no-ops.
        /// </summary>
        private void PurgeObject()
        {
            Controls.Clear();
            if (_GeckoWebBrowser != null)
            {
                lock (_lock)
                {
                    if (_StaticGeckoWebBrowsers.ContainsKey(_GeckoWebBrowser))
                    {
                        _StaticGeckoWebBrowsers.Remove(_GeckoWebBrowser);
                        _GeckoWebBrowser.Dispose();
                    }
                }
            }
            _GeckoWebBrowser = null;
            // A new delegate to the same method on the same instance compares equal, so this
            // removes the handler added in the constructor before the timer is stopped.
            vMemoryPurge.Tick -= new EventHandler(VMemoryPurge_Tick);
            vMemoryPurge.Stop();
            vMemoryPurge.Dispose();
        }
        int cpt = 0;

        /// <summary>
        /// An empty Post means a plain load; anything else is sent as a form-urlencoded body. The
        /// URL is stored in _url even when no engine exists, and the context menu item reads it.
        /// </summary>
        public void Navigate(string url, string Post = "")
        {
            if (_GeckoWebBrowser != null)
            {
                try
                {
                    // History above ten entries triggers a heap minimize before the load. Any
                    // exception from reading History is ignored so that navigation still goes
                    // ahead.
                    if (_GeckoWebBrowser.History.Count > 10) { Purge(); }
                }
                catch { }
                if (Post == "")
                {
                    _GeckoWebBrowser.Navigate(url);
                }
                else
                {
                    // The previous body stream is disposed only here, when the next POST replaces
                    // it, so the stream stays referenced by the field after the load starts.
                    if (postData != null) { postData.Dispose(); }
                    postData = MimeInputStream.Create();
                    postData.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                    postData.SetData(Post);
                    // Stops any load in progress before starting the POST.
                    _GeckoWebBrowser.Stop();
                    _GeckoWebBrowser.Navigate(url, GeckoLoadFlags.None, null, postData);
                }
            }
            _url = url;
        }

        MimeInputStream postData;

        /// <summary>
        ///  Frees memory on the backend.
        /// </summary>
        public void Purge()
        {
            if (_GeckoWebBrowser != null)
            {
                // Fetches the XPCOM memory service by its contract ID and asks it to release
                // unused heap; true requests this immediately.
                Xpcom.GetService<nsIMemory>("@mozilla.org/xpcom/memory-service;1").HeapMinimize(true);
            }
        }

        private void InitializeComponent()
        {
            components = new Container();
            contextMenuStrip1 = new ContextMenuStrip(components);
            dansLeNavigateurToolStripMenuItem = new ToolStripMenuItem();
            contextMenuStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
                dansLeNavigateurToolStripMenuItem});
            contextMenuStrip1.Name = "contextMenuStrip1";
            contextMenuStrip1.Size = new Size(172, 48);
            // 
            // dansLeNavigateurToolStripMenuItem
            // 
            dansLeNavigateurToolStripMenuItem.Name = "dansLeNavigateurToolStripMenuItem";
            dansLeNavigateurToolStripMenuItem.Size = new Size(171, 22);
            dansLeNavigateurToolStripMenuItem.Text = "Dans le navigateur";
            dansLeNavigateurToolStripMenuItem.Click += new EventHandler(dansLeNavigateurToolStripMenuItem_Click);
            // 
            // WebBrowser
            // 
            Name = "WebBrowser";
            Size = new Size(712, 150);
            contextMenuStrip1.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// Set on the first call so the engine is created only once per control.
        /// </summary>
        private bool _One;
        /// <summary>
        /// Creates the shared <see cref="GeckoWebBrowser"/> hosted by this control.
        /// </summary>
        private void InitGeckoWebBrowser()
        {
            if (Params.DesignMode) { return; }
            if (_One) { return; }
            _One = true;
            GeckoWebBrowser b = null;
            lock (_lock)
            {
                if (b == null)
                {
                    b = new GeckoWebBrowser() { Dock = DockStyle.Fill };
                    _StaticGeckoWebBrowsers.Add(b, true);
                }
                _GeckoWebBrowser = b;
            }
            // These are user-level preferences shared by the whole engine, so each new control
            // writes the same values again. History and the built-in error pages are turned off,
            // disk and memory caches are on, and the script run-time limit and the Flash plugin
            // state are set to 0.
            Gecko.GeckoPreferences.User["places.history.enabled"] = false;
            Gecko.GeckoPreferences.User["security.warn_viewing_mixed"] = false;
            Gecko.GeckoPreferences.User["plugin.state.flash"] = 0;
            Gecko.GeckoPreferences.User["browser.cache.disk.enable"] = true;
            Gecko.GeckoPreferences.User["browser.cache.memory.enable"] = true;
            Gecko.GeckoPreferences.User["browser.xul.error_pages.enabled"] = false;
            Gecko.GeckoPreferences.User["dom.max_script_run_time"] = 0;
            Gecko.GeckoPreferences.User["browser.download.manager.showAlertOnComplete"] = false;
            Gecko.GeckoPreferences.User["privacy.popups.showBrowserMessage"] = false;

            b.BackColor = Color.White;
            b.ForeColor = Color.White;

            // Wraps the Gecko URI in WinForms navigating arguments with an empty target frame. A
            // handler that sets Cancel is copied back, which cancels the engine's load.
            b.Navigating += (sender, e) =>
            {
                WebBrowserNavigatingEventArgs wbe = new WebBrowserNavigatingEventArgs(e.Uri, "");
                if (Navigating != null)
                {
                    Navigating(sender, wbe);
                }
                e.Cancel = wbe.Cancel;
            };
            b.Navigated += (sender, e) =>
            {
                if (Navigated != null)
                {
                    Navigated(sender, e);
                }
            };
            b.FrameNavigating += (sender, e) =>
            {
                if (FrameNavigating != null)
                {
                    FrameNavigating(sender, e);
                }
            };
            if (_url != "")
            {
                Navigate(_url);
                _url = "";
            }
            b.DocumentTitleChanged += (sender, e) =>
            {
                if (DocumentTitleChanged != null)
                {
                    DocumentTitleChanged(sender, e);
                }
            };
            b.MouseWheel += (sender, e) =>
            {
            };
            // Ctrl plus scroll events are marked handled, so the engine does not act on them.
            b.DomMouseScroll += (sender, e) =>
            {
                if (e.CtrlKey)
                {
                    e.Handled = true;
                }
            };

            b.NavigationError += (sender, e) =>
            {
                if (NavigationError != null)
                {
                    NavigationError(sender, e);
                }
            };
            // The user is asked about a certificate error; any answer other than Yes leaves the
            // load failed. On Yes, a permanent override (temporary is false) for mismatch,
            // untrusted and time errors is stored for this URI and certificate. The failed load is
            // not retried, so the user is told to repeat the operation.
            b.NSSError += (sender, e) =>
            {
                if (System.Windows.Forms.MessageBox.Show(this.FindForm(), "Le certificat de la machine distante n'est pas valide. Voulez-vous lui faire confiance ?", "Certificat", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                {
                    return;
                }
                var a = Xpcom.ProfileDirectory;
                var service = CertOverrideService.GetService();
                service.ValidityOverride += Service_ValidityOverride;
                service.RememberValidityOverride(e.Uri, e.Certificate, CertOverride.Mismatch | CertOverride.Untrusted | CertOverride.Time, /*temporary:*/ false);
                Gecko.Certificates.CertificateDatabase.GetCerts();
                System.Windows.Forms.MessageBox.Show(this.FindForm(), "Le certificat de la machine distance vient d'être installée automatiquement. Recommencer l'opération pour continuer !");
            };
            b.DocumentCompleted += (sender, e) =>
            {
                if (DocumentCompleted != null)
                {
                    DocumentCompleted(sender, e);
                }
            };
            // The engine's own menu is replaced by the single "Dans le navigateur" item.
            b.NoDefaultContextMenu = true;
            b.ContextMenuStrip = contextMenuStrip1;
            Controls.Add(b);
        }

        private void Service_ValidityOverride(object sender, CertOverrideEventArgs e)
        {
        }

        /// <summary>
        /// DocumentTitle and Document pass straight through to the engine.
        /// </summary>
        public string DocumentTitle
        {
            get
            {
                return _GeckoWebBrowser.DocumentTitle;
            }
        }

        /// <summary>
        /// See <see cref="GeckoWebBrowser.Document" />.
        /// </summary>
        public GeckoDocument Document
        {
            get
            {
                return _GeckoWebBrowser.Document;
            }
        }

        /// <summary>
        /// Process.Start on a URL hands it to the shell, which opens the system's default handler
        /// for it.
        /// </summary>
        private void dansLeNavigateurToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(_url))
            {
                Process.Start(_url);
            }
        }


        /// <summary>
        /// Replaces the SESSION_ID cookie for the host on path "/" with one that expires ten days
        /// from now. Removing it first means only the new value remains. Does nothing unless init
        /// is true.
        /// </summary>
        public static void Cookie(string Host, string SessionID)
        {
            if (init)
            {
                CookieManager.Remove(Host, "SESSION_ID", "/", false);
                CookieManager.Add(Host, "/", "SESSION_ID", SessionID, false, true, true, ToUnixTime(DateTime.Now.AddDays(10)));
            }
        }

        /// <summary>
        /// Whole seconds between 1970-01-01 and Date as given, with the fraction truncated by the
        /// cast. For example, 1970-01-02 00:00:30 gives 86430.
        /// </summary>
        private static long ToUnixTime(DateTime Date)
        {
            return (long)(Date - new DateTime(1970, 1, 1)).TotalSeconds;
        }
        public override void UpdateIU(UserConfort UserConfort)
        {
        }

        public void LoadHtml(string HTML)
        {
            _GeckoWebBrowser.LoadHtml(HTML);
        }
        /// <summary>
        /// Clears the view by loading an empty UTF-8 HTML5 document through LoadHtml.
        /// </summary>
        public void ResetPage()
        {
            LoadHtml(@"<!DOCTYPE html><html><head><meta charset=""utf-8"" /><title></title></head><body></body></html>");
        }
    }
}
