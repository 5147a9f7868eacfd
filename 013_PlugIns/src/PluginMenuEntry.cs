using System;
using IOLicence;

namespace PlugIns
{
    /// <summary>
    /// Entrée de menu d'un plugin : le nom donne le chemin du menu, les niveaux étant séparés par
    /// « | », et le type lancé est un IPluggable.
    /// </summary>
    public class PluginMenuEntry : PluginEntry
    {
        public readonly PluginIcon pIcon;

        public PluginMenuEntry(string RefPriority, string MenuPath, string Image, Type EntryType, params CSTRights[] Rights) :
            base(RefPriority, MenuPath, EntryType, Rights)
        {
            pIcon = new PluginIcon(Image ?? "");
        }

        public override void OnThemeChanged()
        {
            pIcon.ReloadIcons();
        }
    }
}
