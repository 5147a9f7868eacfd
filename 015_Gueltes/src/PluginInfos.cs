/*
 * Supplies the plugin framework with the Gueltes plugin's name, priority and entries, which open
 * the plan list and the DefinePlan form from model or client selections.
 */
using ManagedReports;
using Filters;
using PlugIns;
using AvForm;
using LoadResources;

namespace Gueltes
{
	public class PluginInfos : Plugin
	{
		/// <summary>
		/// Retourne le nom du plugin
		/// </summary>
		protected override string GetName()
		{
			return "Gueltes";
		}
		protected override int GetPriority()
		{
			return 7001;
		}

		protected override PluginEntry[] GetEntries()
		{
			// Translated labels are joined with "|" into a prefix like Ventes|Plans de Gueltes|,
			// which the list entry below extends with its own label.
			string strRoot = LoadPack.Translate("&Ventes") + "|" + LoadPack.Translate("&Plans de Gueltes") + "|";
			return new PluginEntry[]{
				new PluginMenuSeparator(LoadPack.Translate("&Ventes") + "|"),
				new VFormPluginEntry("", strRoot + LoadPack.Translate("&Plans de Gueltes"), "", typeof(ListePlansGueltes)),
				new PluginSelectModele(LoadPack.Translate("Plan de gueltes sur modèles"),typeof(DefinePlan)),
				new PluginSelectClient(LoadPack.Translate("Plan de gueltes sur clients"),typeof(DefinePlan)),
			};
		}

	}


}
