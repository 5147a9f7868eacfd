/*
 * Tests the commission plan window DefinePlan as opened by the selection entries of the daemon's
 * plug-in scan, on the shared booted base. Ecran swaps in the daemon's pool and puts a main window
 * behind the screens. Valider clicks OK and waits until the window closes or the label box is
 * enabled again. The test saves a plan over a model selection with two tiers, checks its rows and
 * its listing, and checks that an empty label and a label already in use are both refused.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Filters;
using Gueltes;
using IOLicence;
using PlugIns;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// The commission plan the Gueltes selection entries open (DefinePlan), on the booted base of
    /// BusinessBase.
    /// </summary>
    [Collection("BusinessBase")]
    public class P015_GueltesTests
    {
        private readonly BusinessBase _Base;

        public P015_GueltesTests(BusinessBase b)
        {
            _Base = b;
        }

        /// <summary>
        /// The selection entries as the daemon's plug-in scan gives them, for a profile with the
        /// right of the modules.
        /// </summary>
        internal static PluginEntry[] Selections()
        {
            var manager = new PluginManager();
            manager.LookForPlugins(Path.GetDirectoryName(typeof(PluginManager).Assembly.Location), "RepDaemon.dll", true, null, false);
            // A fresh licence and Right_OK go to Attrib, and the licence the manager keeps then
            // filters the entries.
            manager.Attrib(new IOLicence.IOLicence(), new Rights(CSTRights.Right_OK));
            return manager.GetEntriesByType(typeof(PluginSelectList), manager.Licence);
        }

        /// <summary>
        /// Runs Test as on the front end: the base's pool, a user of the store 16384 and a main
        /// window open behind the screens.
        /// </summary>
        internal static void Ecran(BusinessBase b, Action Test)
        {
            // Both globals are saved first so finally can restore them for the next tests.
            var pool = LienSGBDM.SGBDM.ListeConnexions;
            var main = AvForm.WindowsManager.Manager.MainWindow;
            LienSGBDM.SGBDM.ListeConnexions = b.Daemon.SqlPool;
            try
            {
                P003_BrowseTests.WithParams(new P003_BrowseTests.FormatParams { No_Magasin = "16384" }, () =>
                {
                    using (var behind = new Form())
                    {
                        behind.Show();
                        AvForm.WindowsManager.Manager.MainWindow = behind;
                        Test();
                    }
                });
            }
            finally
            {
                AvForm.WindowsManager.Manager.MainWindow = main;
                LienSGBDM.SGBDM.ListeConnexions = pool;
            }
        }

        internal static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Clicks OK and waits for the save to end.
        /// </summary>
        internal static void Valider(Form fenetre)
        {
            ((Button)fenetre.AcceptButton).PerformClick();
            // An enabled label box signals that the save ended without closing the window, and a
            // closed window also ends the wait.
            UiTest.PumpUntil(() => fenetre.IsDisposed || Find<TextBox>(fenetre, "vTextBoxLibelle").Enabled);
        }

        [Fact]
        public void APlanOverTheSelectionIsSavedWithItsTiersAndListed_AnEmptyOrUsedLabelIsRefused()
        {
            Ecran(_Base, () =>
            {
                PluginEntry[] entries = Selections().Where(e => e.CallEntry == typeof(DefinePlan)).ToArray();
                var modeles = new FrontEndFilterComponent();
                modeles.Include("Modele", "16394");
                // Launches the model selection entry with a filter holding model 16394.
                entries.OfType<PluginSelectModele>().Single().Launch(modeles, null);
                DefinePlan plan = Application.OpenForms.OfType<DefinePlan>().Last();
                Assert.Equal(PluginSelectList.TypeParam.ListCrit, plan.TypeDonnees);

                // With an empty label the save is refused: the window stays open and no plan row
                // exists.
                Valider(plan);
                Assert.False(plan.IsDisposed);
                Assert.Equal(0L, _Base.Scalar("SELECT count(*) FROM planguelte"));

                Find<TextBox>(plan, "vTextBoxLibelle").Text = "Printemps";
                Find<AvForm.AvDate>(plan, "avDateDebut").Date = new DateTime(2027, 3, 1);
                Find<AvForm.AvDate>(plan, "avDateFin").Date = new DateTime(2027, 5, 31);
                // Two tiers as value and gain pairs: 10 gives 5, and 20 gives 12.5.
                foreach (var palier in new[] { new[] { 10m, 5m }, new[] { 20m, 12.5m } })
                {
                    Find<NumericUpDown>(plan, "vNumericUpDownValeur").Value = palier[0];
                    Find<NumericUpDown>(plan, "vNumericUpDownGain").Value = palier[1];
                    Find<Button>(plan, "vButtonAjouter").PerformClick();
                }
                Valider(plan);
                Assert.True(plan.IsDisposed);
                // The plan is found by every field typed, with both type columns at 0.
                long no = Convert.ToInt64(_Base.Scalar("SELECT no_planguelte FROM planguelte WHERE libelle = 'Printemps' AND datedebut = '2027-03-01' AND datefin = '2027-05-31' AND typedeclencheur = 0 AND typegain = 0"));
                // The plan's filter is stored as the XML of the selection passed at launch.
                Assert.Equal(modeles.XMLFilter, _Base.Scalar("SELECT filtre FROM planguelte WHERE no_planguelte = " + no));
                // The float8 cast makes the gains print as 5 and 12.5, and the tiers are joined in
                // value order.
                Assert.Equal("10=5,20=12.5", _Base.Scalar("SELECT string_agg(valeur || '=' || gain::float8, ',' ORDER BY valeur) FROM palierguelte WHERE no_planguelte = " + no));

                // The customers' entry opens the same window; the label is taken.
                var clients = new FrontEndFilterComponent();
                clients.Include("Client", "16384");
                entries.OfType<PluginSelectClient>().Single().Launch(clients, null);
                // The window opened last is the one the customers' entry just launched.
                using (DefinePlan second = Application.OpenForms.OfType<DefinePlan>().Last())
                {
                    Assert.Equal(PluginSelectList.TypeParam.ListClient, second.TypeDonnees);
                    Find<TextBox>(second, "vTextBoxLibelle").Text = "Printemps";
                    Valider(second);
                    Assert.False(second.IsDisposed);
                    // There is still one plan, because the used label blocked the second save.
                    Assert.Equal(1L, _Base.Scalar("SELECT count(*) FROM planguelte"));
                }

                using (var liste = new ListePlansGueltes())
                {
                    liste.Show();
                    var browse = Find<Browse.Browse>(liste, "browse");
                    UiTest.PumpUntil(() => browse.Items.Count == 1);
                    // The browse's reference field holds the plan's key.
                    Assert.Equal(no, Convert.ToInt64(browse.GetChampDeReference(0)));
                }
            });
        }
    }
}
