/*
 * Exercises the plug-in manager in two ways. A scan of the daemon assembly must find the help
 * plug-in and its menus. A plug-in defined here has an entry needing the admin right and the
 * ProxyPass licence option. Entries are filtered by licence through GetEntriesByType and by rights
 * through Control and ControlRights.
 */
using System;
using System.IO;
using IOLicence;
using PlugIns;
using Xunit;

namespace RepDaemon.Tests
{
    public class P013_PlugInsTests
    {
        public class GuardedPlugin : Plugin
        {
            protected override string GetName() { return "Guarded"; }
            /// <summary>
            /// One menu entry needing CSTRights.Admin, plus a separator that GetAllEntries is
            /// expected to leave out.
            /// </summary>
            protected override PluginEntry[] GetEntries()
            {
                return new PluginEntry[] {
                    new PluginMenuEntry("", "Menu|Open", "", typeof(object), CSTRights.Admin),
                    new PluginMenuSeparator("Menu|"),
                };
            }
            /// <summary>
            /// Without this option in the licence, no entry of the plug-in passes.
            /// </summary>
            protected override IOLicenceOptions[] GetLicenceNeed() { return new[] { IOLicenceOptions.ProxyPass }; }
        }

        [Fact]
        public void TheDaemonScanFindsThePluginsOfItsOwnAssembly()
        {
            var manager = new PluginManager();
            manager.LookForPlugins(Path.GetDirectoryName(typeof(PluginManager).Assembly.Location), "RepDaemon.dll", true, null, false);
            manager.InitPlugins();
            manager.Attrib(null, null);

            Plugin help = manager["Aide"];
            Assert.NotNull(help);
            PluginEntry[] menus = Array.FindAll(manager.GetEntriesByType(typeof(PluginMenuEntry), manager.Licence), e => e.ParentPlugin == help);
            // The help plug-in is expected to give three menu entries, all of them allowed.
            Assert.Equal(3, menus.Length);
            Assert.All(menus, e => Assert.True(e.Control(manager.Licence, manager.Rights)));
            // The unique identifier leads back to the same entry object.
            Assert.Same(menus[0], manager.SearchPluginEntryById(menus[0].GetUniqueIdentifier()));
        }

        [Fact]
        public void EntriesAreFilteredByLicenceOptionsAndRights()
        {
            var manager = new PluginManager();
            manager.AddPlugin(new GuardedPlugin(), false);
            manager.Attrib(null, new Rights(true));
            PluginEntry open = manager["Guarded"]["Menu|Open"];

            // A fresh licence lacks ProxyPass, so the list comes back empty.
            Assert.Empty(manager.GetEntriesByType(typeof(PluginMenuEntry), new IOLicence.IOLicence()));
            // Admin rights alone pass, as the next lines show, so this refusal comes from the
            // licence side.
            Assert.False(open.Control(manager.Licence, manager.Rights));
            Assert.False(open.ControlRights(new Rights(false)));
            Assert.True(open.ControlRights(new Rights(true)));
            Assert.DoesNotContain(manager.GetAllEntries(), e => e is PluginMenuSeparator);
        }
    }
}
