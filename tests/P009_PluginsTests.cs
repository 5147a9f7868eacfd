/*
 * Scans the daemon assembly for plug-ins and checks that the screen plug-ins are registered and
 * that their entries pass or fail by rights and licence. The licence's named specifics are reached
 * by reflection, to switch one plug-in on without a licence file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using IOLicence;
using PlugIns;
using Xunit;

namespace RepDaemon.Tests
{
    public class P009_PluginsTests
    {
        private static PluginManager Scan()
        {
            var manager = new PluginManager();
            // Scans the folder of the PlugIns assembly, limited to RepDaemon.dll.
            manager.LookForPlugins(Path.GetDirectoryName(typeof(PluginManager).Assembly.Location), "RepDaemon.dll", true, null, false);
            return manager;
        }

        [Fact]
        public void TheDaemonScanRegistersTheScreenPluginsWithTheirEntriesFilteredByRightsAndLicence()
        {
            PluginManager manager = Scan();
            foreach (string name in new[] { "Echeancier", "Gueltes", "Inventaires", "Jaldadex", "Splio", "Aide" })
                Assert.NotNull(manager[name]);

            var licence = new IOLicence.IOLicence();
            PluginEntry schedules = manager.GetAllEntries().Single(e => e.CallEntry == typeof(Echeancier.ListeEcheanciers));
            // An empty rights set refuses the schedules entry, while the single right
            // STOCK_ENTREES_ECHEANCIERS lets it through.
            Assert.False(schedules.Control(licence, new Rights(false)));
            Assert.True(schedules.Control(licence, new Rights(CSTRights.STOCK_ENTREES_ECHEANCIERS)));

            PluginEntry[] selections = manager.GetEntriesByType(typeof(PluginSelectList), licence);
            // DefinePlan is reached through two selection entries, the model one and the customer
            // one that P015 launches.
            Assert.Equal(2, selections.Count(e => e.CallEntry == typeof(Gueltes.DefinePlan)));
            Assert.Contains(selections, e => e is PluginSelectModele && e.CallEntry == typeof(Inventaires.InventaireDirect));

            // Jaldadex and Splio are for the licences that name them.
            Assert.False(manager["Jaldadex"].ControlLicence(licence));
            ((HashSet<string>)typeof(IOLicence.IOLicence).GetField("_Specifics", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(licence)).Add("jaldadex");
            // The private _Specifics set is filled by reflection. Adding the lowercase name is
            // enough for Jaldadex, while Splio stays refused.
            Assert.True(manager["Jaldadex"].ControlLicence(licence));
            Assert.False(manager["Splio"].ControlLicence(licence));
        }
    }
}
