using LoadResources;
using AvForm;
using PlugIns;
using IOLicence;

namespace Echeancier
{
    /// <summary>
    /// Implémentation de PlugIn.Plugin
    /// Informations sur le Plug-In
    /// </summary>
    public class PluginInfos : Plugin
    {
        /// <summary>
        /// Méthode de base fournissant le nom du module.
        /// </summary>
        /// <returns></returns>
        protected override string GetName()
        {
            return "Echeancier";
        }

        /// <summary>
        /// Méthode de base fournissant la priorité du module.
        /// </summary>
        /// <returns></returns>
        protected override int GetPriority()
        {
            // Priority value used by the plugin host to order modules.
            return 7001;
        }

        /// <summary>
        /// Méthode de base fournissant la liste des onglets que le module rajoute à l'application principale.
        /// </summary>
        /// <returns></returns>
        protected override PluginEntry[] GetEntries()
        {
            // The menu path is built from translated labels joined by "|"; the first entry adds a
            // separator and the second opens the supplier schedule list under the schedules right.
            string MainMenu = LoadPack.Translate("&Stock") + "|" + LoadPack.Translate("&Livraisons && corrections de stock") + "|";
            return new PluginEntry[]
			{
				new VFormPluginEntry("", MainMenu + "-","",null,new CSTRights[]{CSTRights.RIGHT_ONLY_ADD}),
                new VFormPluginEntry("", MainMenu + LoadPack.Translate("&Echéanciers fournisseur"), "", typeof(ListeEcheanciers),new CSTRights[]{CSTRights.STOCK_ENTREES_ECHEANCIERS})
			};
        }
    }
}
