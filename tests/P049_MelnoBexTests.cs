/*
 * Window tests of the MelnoBex controls, with shared helpers in UiTest. UserParams serves user
 * parameters from a dictionary, and PumpUntil and Pump run the message loop. Most tests swap
 * CurrentUser.Params or CurrentUser.ConfortParams for their own, show a window and pump so layout
 * and theming run. They put the previous values back in finally. ThemedWindow saves its layout
 * under J33, and a later window of that name reads it back, so closing one window before showing
 * the next is part of what is tested.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using AvForm;
using MelnoBex;
using Parametre;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// Helpers of the window tests: user parameters given by key, and a message pump.
    /// </summary>
    internal static class UiTest
    {
        /// <summary>
        /// Implements IParamsValues over Values. Only GetBool, GetColor, GetFont, GetString and
        /// GetValue read the dictionary; the other typed getters return fixed values whatever the
        /// key.
        /// </summary>
        internal class UserParams : IParamsValues
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            /// <summary>
            /// LocalComportement is given this instance.
            /// </summary>
            public UserParams() { LocalComportement = new LocalComportement(this); }
            /// <summary>
            /// A missing key gives null, which each getter turns into its own default.
            /// </summary>
            object Find(string key) { object v; return Values.TryGetValue(key, out v) ? v : null; }
            public bool Drafting { get; set; }
            /// <summary>
            /// False when the key is missing or holds anything but a bool.
            /// </summary>
            public bool GetBool(string k) { return Find(k) is bool b && b; }
            /// <summary>
            /// Color.Empty when the key is missing or holds anything but a Color.
            /// </summary>
            public Color GetColor(string k) { return Find(k) is Color c ? c : Color.Empty; }
            public DateTime GetDateTime(string k) { return DateTime.MinValue; }
            public decimal GetDecimal(string k) { return 0; }
            public Font GetFont(string k) { return Find(k) as Font; }
            public int GetInt32(string k) { return 0; }
            public long GetInt64(string k) { return 0; }
            /// <summary>
            /// A missing or non-string value gives "", never null.
            /// </summary>
            public string GetString(string k) { return Find(k) as string ?? ""; }
            public object GetValue(string k) { return Find(k); }
            public T Get<T>(string k) { return default(T); }
            /// <summary>
            /// Writes into the same dictionary the getters read, so a value set by the code under
            /// test is seen by later reads.
            /// </summary>
            public void SetValue(string k, object v) { Values[k] = v; }
            public void Sauvegarde(IContexteMetier c) { }
            public IOLicence.IOLicence Licence { get { return null; } }
            public string No_Magasin { get; set; }
            public string No_Profil { get; set; }
            public string XmlFilter { get { return ""; } }
            public string Username { get { return "test"; } }
            public DateTime ValidityDate { get { return DateTime.MaxValue; } }
            public DateTime LimitDate { get { return DateTime.MaxValue; } }
            public DateTime LimitDateExercice { get { return DateTime.MaxValue; } }
            public CultureInfo ProfilCulture { get { return CultureInfo.InvariantCulture; } }
            public LocalComportement LocalComportement { get; private set; }
            public TemplateObjet.SystemCaches.CacheBase SystemCache { get { return null; } }
            public IOLicence.TokenKind? ProfilToken { get { return null; } }
        }

        /// <summary>
        /// Runs the window messages until the condition holds, 10 s at most.
        /// </summary>
        internal static void PumpUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // The condition is tested before each round, so one that already holds returns without
            // pumping.
            while (!condition() && watch.ElapsedMilliseconds < 10000)
            {
                // DoEvents lets the window handle its queued messages, with a 10 ms pause between
                // rounds.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // Tested once more after the loop, so a timeout fails the test instead of returning
            // quietly.
            Assert.True(condition());
        }

        /// <summary>
        /// Pumps for a fixed time, for effects that have no condition to wait on.
        /// </summary>
        internal static void Pump(int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }

    [Collection("WinForms")]
    public class P049_MelnoBexTests
    {
        class ThemedWindow : VForm
        {
            /// <summary>
            /// The names split and group take part in the keys of the saved settings, as the last
            /// test shows.
            /// </summary>
            public readonly VSplitContainer Split = new VSplitContainer { Name = "split", Dock = DockStyle.Fill };
            public readonly VRetractGroup2 Group = new VRetractGroup2 { Name = "group", Dock = DockStyle.Top, Title = "Filtres" };
            public readonly VLabel Label = new VLabel { Text = "Magasin" };
            /// <summary>
            /// ColorFix keeps this red foreground when the theme sets the text colour.
            /// </summary>
            public readonly VLabel FixedLabel = new VLabel { Text = "Fixe", ColorFix = true, ForeColor = Color.Red };

            public ThemedWindow()
            {
                // Name under which the window's layout is saved and read.
                NomDeSauveGarde = "J33";
                ClientSize = new Size(600, 400);
                Split.Panel1.Controls.Add(Label);
                Split.Panel2.Controls.Add(FixedLabel);
                Controls.Add(Split);
                Controls.Add(Group);
            }
        }

        [Fact]
        public void ThemedWindowAppliesThemeAndRemembersSplitterAndRetractGroup()
        {
            // CurrentUser is shared by every test, so the previous values are kept and restored in
            // finally.
            var before = CurrentUser.Params;
            var beforeConfort = CurrentUser.ConfortParams;
            var user = new UiTest.UserParams();
            user.Values["ParamsCouleurfond1"] = Color.Beige;
            user.Values["ParamsCouleurText"] = Color.DarkBlue;
            user.Values["ParamsFontFenetre"] = new Font(FontFamily.GenericSansSerif, 11f);
            CurrentUser.Params = user;
            // A fresh UtilisateurParam, so the first window starts with no saved layout and the
            // second reads what the first saved.
            CurrentUser.ConfortParams = new UtilisateurParam("test");
            try
            {
                using (var window = new ThemedWindow())
                {
                    window.Show();
                    // Pumping for 100 ms lets the window show and take the theme before its
                    // colours are read.
                    UiTest.Pump(100);
                    Assert.Equal(Color.Beige.ToArgb(), window.BackColor.ToArgb());
                    Assert.Equal(Color.DarkBlue.ToArgb(), window.Label.ForeColor.ToArgb());
                    Assert.Equal(11f, window.Label.Font.Size);
                    // The fixed label keeps red although the theme text colour is dark blue.
                    Assert.Equal(Color.Red.ToArgb(), window.FixedLabel.ForeColor.ToArgb());

                    // A new theme reaches the open window.
                    user.Values["ParamsCouleurText"] = Color.DarkGreen;
                    // AppliquerTheme reaches windows that are already open.
                    Params.AppliquerTheme();
                    UiTest.Pump(50);
                    Assert.Equal(Color.DarkGreen.ToArgb(), window.Label.ForeColor.ToArgb());

                    // A quarter of the width, so the restored value differs from the middle that
                    // an unreadable setting gives.
                    window.Split.SplitterDistance = window.Split.Width / 4;
                    window.Group.Collapse();
                    UiTest.Pump(50);
                    // Closing stores the splitter position and the collapsed state under J33.
                    window.Close();
                }

                using (var window = new ThemedWindow())
                {
                    window.Show();
                    UiTest.Pump(100);
                    // The restored position may differ from the quarter by up to 2 pixels either
                    // way.
                    Assert.InRange(window.Split.SplitterDistance, window.Split.Width / 4 - 2, window.Split.Width / 4 + 2);
                    Assert.True(window.Group.IsCollapsed);
                    // A collapsed group is 21 pixels high.
                    Assert.Equal(21, window.Group.Height);
                    window.Close();
                }
            }
            finally
            {
                CurrentUser.Params = before;
                CurrentUser.ConfortParams = beforeConfort;
            }
        }

        [Fact]
        public void SorterPutsTheTitlesLeftOutOfASavedOrderAfterTheOthers()
        {
            using (var sorter = new VControlSorter())
            {
                sorter.AddItem(new VLabel(), "Ventes");
                sorter.AddItem(new VLabel(), "Stock");
                sorter.AddItem(new VLabel(), "Clients");

                // The saved order names only Clients.
                sorter.SetOrdre(new List<string> { "Clients" });

                // Titles left out of the saved order follow it, in the order they were added.
                Assert.Equal(new[] { "Clients", "Ventes", "Stock" }, sorter.GetTitlesByOrder());
            }
        }

        [Fact]
        public void RetractGroupButtonRunsAHandlerAddedAfterItIsShown()
        {
            var bouton = new VRetractGroupBouton { Text = "Supprimer" };
            using (var form = new Form { ClientSize = new Size(400, 200) })
            {
                var group = new VRetractGroup2 { Name = "messages", Dock = DockStyle.Fill, Title = "Messages" };
                form.Controls.Add(group);
                // The group makes a VButton of its own for this bouton, found by its text further
                // down.
                group.Buttons.AddRange(new[] { bouton });
                form.Show();
                UiTest.Pump(50);
                int clicks = 0;
                // As a screen does in its Load, once the group has made its buttons.
                bouton.Click += (sender, e) => clicks++;

                // Clicks the VButton the group made, not the VRetractGroupBouton itself.
                foreach (Control c in group.Controls)
                    if (c is VButton b && b.Text == "Supprimer")
                        b.PerformClick();

                // The late handler runs, and exactly once.
                Assert.Equal(1, clicks);
                form.Close();
            }
        }

        [Fact]
        public void AMenuItemAddedByItsCaptionIsAThemedItem()
        {
            using (var menu = new VContextMenu())
            {
                // Adding by caption returns a VMenuItem drawn by its owner.
                VMenuItem item = menu.MenuItems.Add("Ouvrir", (sender, e) => { });
                Assert.True(item.OwnerDraw);
                // The base Menu collection holds that same object.
                Assert.Same(item, ((Menu)menu).MenuItems[0]);
            }
        }

        [Fact]
        public void TooltipIconKeepsTheWholeTextAroundIt()
        {
            var before = CurrentUser.Params;
            var user = new UiTest.UserParams();
            // Only the window font is set; every other parameter takes the UserParams defaults.
            user.Values["ParamsFontFenetre"] = new Font(FontFamily.GenericSansSerif, 9f);
            CurrentUser.Params = user;
            try
            {
                using (var form = new Form())
                using (var tooltip = new VTooltip())
                {
                    // The popup handler and the final text are private, so they are reached by
                    // reflection.
                    var popup = typeof(VTooltip).GetMethod("RealToolTip_Popup", BindingFlags.NonPublic | BindingFlags.Instance);
                    var shown = typeof(VTooltip).GetField("_TextFinal", BindingFlags.NonPublic | BindingFlags.Instance);
                    Func<string, string> show = text =>
                    {
                        tooltip.SetToolTip(form, text);
                        // Calling the handler directly builds the final text without showing a
                        // tooltip.
                        popup.Invoke(tooltip, new object[] { null, new PopupEventArgs(form, form, false, Size.Empty) });
                        // The icon takes the place of a run of spaces.
                        return Regex.Replace((string)shown.GetValue(tooltip), " +", " ");
                    };

                    // The marker in mid-text gives way to spaces, squeezed here to one, and no
                    // word is lost.
                    Assert.Equal("Voir la fiche", show("Voir ?IMG<info>la fiche"));
                    // A marker at the end leaves one trailing space.
                    Assert.Equal("Enregistrer ", show("Enregistrer ?IMG<save>"));
                }
            }
            finally
            {
                CurrentUser.Params = before;
            }
        }

        [Fact]
        public void UnreadableSavedSplitterPositionFallsBackToTheMiddle()
        {
            var beforeConfort = CurrentUser.ConfortParams;
            CurrentUser.ConfortParams = new UtilisateurParam("test");
            // Under J33, each key joins a control's Name with a property, and both values here
            // cannot be parsed.
            CurrentUser.ConfortParams.SetParam("J33", "split.SplitterDistanceP100", "n/a");
            CurrentUser.ConfortParams.SetParam("J33", "group.IsCollapsed2", "peut-être");
            try
            {
                using (var window = new ThemedWindow())
                {
                    window.Show();
                    UiTest.Pump(100);
                    // An unreadable position gives the middle, half the width within 2 pixels.
                    Assert.InRange(window.Split.SplitterDistance, window.Split.Width / 2 - 2, window.Split.Width / 2 + 2);
                    // An unreadable collapsed flag leaves the group open.
                    Assert.False(window.Group.IsCollapsed);
                    window.Close();
                }
            }
            finally
            {
                CurrentUser.ConfortParams = beforeConfort;
            }
        }
    }
}
