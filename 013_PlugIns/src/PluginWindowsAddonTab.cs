/*
 * Window add-on entry that also names the container in the target window; its two constructors
 * differ only in passing RefPriority to the base.
 */
using System;
using IOLicence;

namespace PlugIns
{
    public class PluginWindowsAddonTab : PluginWindowsAddon
    {
        /// <summary>
        /// Not part of the unique identifier, so two tabs differing only by container share one id.
        /// </summary>
        public readonly string ContainerName;

        public PluginWindowsAddonTab(string Window, string Container, string RefPriority, string EntryName, Type EntryType, params CSTRights[] Rights) :
            base(Window, RefPriority, EntryName, EntryType, Rights)
        {
            ContainerName = Container;
        }

        public PluginWindowsAddonTab(string Window, string Container, string EntryName, Type EntryType, params CSTRights[] Rights) :
            base(Window, EntryName, EntryType, Rights)
        {
            ContainerName = Container;
        }
    }
}
