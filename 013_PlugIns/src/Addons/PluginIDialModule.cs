/*
 * Registers a plugin entry that carries an icon name, which stays printscreen16 unless the
 * icon-taking constructor is used.
 */
using System;

using IOLicence;
using LoadResources;
using PlugIns;


namespace PlugIns.Addons
{
	public class PluginIDialModule:PluginEntry
	{
		public readonly string Icon="printscreen16";
        public PluginIDialModule(string EntryName, Type TypePlugin, params CSTRights[] NeededRights)
            :base(EntryName, TypePlugin, NeededRights)
        {}

        public PluginIDialModule(string Icon, string EntryName, Type TypePlugin, params CSTRights[] NeededRights)
            : this(EntryName, TypePlugin, NeededRights)
		{
            // The chained constructor runs first, so this assignment replaces the printscreen16
            // initializer value.
            this.Icon = Icon;
		}


	}
}
