using System;
using IOLicence;

namespace PlugIns
{
    /// <summary>
    /// Séparateur dans le menu indiqué : son nom finit par « - », ce qui le tient hors des
    /// entrées lançables.
    /// </summary>
    public class PluginMenuSeparator : PluginMenuEntry
    {
        public PluginMenuSeparator(string MenuPath) :
            base("", MenuPath + "-", "", null, new CSTRights[1])
        {
        }

        public override bool IsDirectLaunchable()
        {
            return false;
        }
    }
}
