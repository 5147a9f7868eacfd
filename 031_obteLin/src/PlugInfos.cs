/*
 * Registers a plugin with a fixed name whose only entry is a scheduled task of type
 * TacheHistorique, with translated labels and one required right.
 */
using System.Xml.XPath;
using System.Windows.Interop;
using IOLicence;
using LoadResources;
using PlugIns;

namespace obteLin
{
    public class PlugInfos : Plugin
    {
        protected override string GetName()
        {
            return "ralrifen-Historique";
        }

        protected override PluginEntry[] GetEntries()
        {
            // The argument type is passed as an assembly-qualified name string.
            return new[]
                {
                    new PluginCronTache(LoadPack.Translate("Travaux d'historique"), typeof(TacheHistorique), "Historique.ArgsHistorique, Historique", LoadPack.Translate("Historiques"),new[]{CSTRights.TACHE_EDITION_STOCKS}),
                };
        }
    }
}
