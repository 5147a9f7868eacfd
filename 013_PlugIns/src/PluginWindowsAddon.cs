/*
 * Base for entries that add content to a named window; they are not launched directly. Their
 * unique identifier is prefixed with the window name, and a theme change reloads the icon when one
 * exists.
 */
using System;
using IOLicence;

namespace PlugIns
{
    public abstract class PluginWindowsAddon : PluginEntry
    {
        public readonly string WindowToComplete;

        public readonly PluginIcon pIcon;

        public PluginWindowsAddon(string Window, string EntryName, Type EntryType, params CSTRights[] Rights) :
            base(EntryName, EntryType, Rights)
        {
            WindowToComplete = Window;
        }

        public PluginWindowsAddon(string Window, string RefPriority, string EntryName, Type EntryType, params CSTRights[] Rights) :
            base(RefPriority, EntryName, EntryType, Rights)
        {
            WindowToComplete = Window;
        }

        public override bool IsDirectLaunchable()
        {
            return false;
        }

        public override void OnThemeChanged()
        {
            if (pIcon != null)
                pIcon.ReloadIcons();
        }

        public override string GetUniqueIdentifier()
        {
            // E.g. window 'Main' with base identifier 'Asm.Plug|Ns.Addon' gives
            // 'Main|Asm.Plug|Ns.Addon'.
            return WindowToComplete+"|"+base.GetUniqueIdentifier();
        }
    }
}
