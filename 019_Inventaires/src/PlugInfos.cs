/*
 * Registers a plugin named "Inventaires" with three entries: a menu item opening ListeInventaires,
 * a tab added to the TabFicheStock form hosting InventByModele, and a model-selection entry for
 * InventaireDirect, all with CSTRights.Right_OK. The ReloadTitle methods copy category and level
 * labels from the current user's settings into an out title.
 */
using PlugIns;
using AvForm;
using FicheStock;
using LoadResources;
using IOLicence;
using Parametre;

namespace Inventaires
{
	public class PlugInfos : Plugin
	{
		protected override string GetName()
		{
			return "Inventaires";
		}

		protected override PluginEntry[] GetEntries()
		{
			// The trailing "|" joins the translated Stock menu to the item, so the first entry's
			// path reads Stock|Inventaires after translation.
			string s = LoadPack.Translate("&Stock") + "|";

			return new PluginEntry[] {
				new VFormPluginEntry("", s + LoadPack.Translate("&Inventaires"), "", typeof(ListeInventaires),CSTRights.Right_OK),

                new PluginWindowsAddonTab(typeof(TabFicheStock).ToString(), "conteneurTabForm1", "-",typeof(InventByModele),CSTRights.Right_OK),
                new PluginSelectModele(LoadPack.Translate("Inventaires"), typeof(InventaireDirect), CSTRights.Right_OK)
            };
		}

        /// <summary>
        /// Source is unused; the title is read live from the current user's settings each call.
        /// </summary>
        private void ReloadTitleCat1(PluginEntry Source, out string Title)
        {
            Title = CurrentUser.Params.LocalComportement.Categorie1;
        }
        private void ReloadTitleCat2(PluginEntry Source, out string Title)
        {
            Title = CurrentUser.Params.LocalComportement.Categorie2;
        }
        private void ReloadTitleCat3(PluginEntry Source, out string Title)
        {
            Title = CurrentUser.Params.LocalComportement.Categorie3;
        }
        private void ReloadTitleCat4(PluginEntry Source, out string Title)
        {
            Title = CurrentUser.Params.LocalComportement.Categorie4;
        }
        private void ReloadTitleNiveau1(PluginEntry Source, out string Title)
        {
            Title = CurrentUser.Params.LocalComportement.Niveau1;
        }
        private void ReloadTitleNiveau2(PluginEntry Source, out string Title)
        {
            Title = CurrentUser.Params.LocalComportement.Niveau2;
        }
        private void ReloadTitleNiveau3(PluginEntry Source, out string Title)
        {
            Title = CurrentUser.Params.LocalComportement.Niveau3;
        }
        private void ReloadTitleNiveau4(PluginEntry Source, out string Title)
        {
            Title = CurrentUser.Params.LocalComportement.Niveau4;
        }
    }
}
