using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Filters.Extractor
{
	/// <summary>
	/// Filtres par identifiant de catégorie ("Magasin", "Pays"...), written out as
	/// &lt;Filters&gt;&lt;Filter Category="Magasin" Mode="Include"&gt;&lt;No&gt;16387&lt;/No&gt;&lt;/Filter&gt;&lt;/Filters&gt;.
	/// </summary>
	public class Filters : Dictionary<string, Filter>
	{
		/// <summary>
		/// Lignes en quarantaine : kept with the others, or left out.
		/// </summary>
		public enum QuarantineState
		{
			Include,
			Exclude
		}

		/// <summary>
		/// Le numéro est écarté par le filtre de la catégorie ; a category without a filter leaves
		/// every number.
		/// </summary>
		public bool IsFiltered(string Category, string No)
		{
			Filter filter;
			return TryGetValue(Category, out filter) && filter.IsFiltered(No);
		}

		public string ToXML()
		{
			XElement root = new XElement("Filters");
			foreach (KeyValuePair<string, Filter> entry in this)
			{
				XElement filter = new XElement("Filter", new XAttribute("Category", entry.Key), new XAttribute("Mode", entry.Value.SaveMode));
				foreach (string no in entry.Value.Datas.Keys)
					filter.Add(new XElement("No", no));
				root.Add(filter);
			}
			return root.ToString(SaveOptions.DisableFormatting);
		}

		/// <summary>
		/// Filtres écrits par ToXML ; null or blank text gives no filter.
		/// </summary>
		public static Filters FromXML(string Xml)
		{
			Filters filters = new Filters();
			if (string.IsNullOrWhiteSpace(Xml))
				return filters;
			foreach (XElement element in XElement.Parse(Xml).Elements("Filter"))
			{
				Filter filter = new Filter((Filter.FilterMode)Enum.Parse(typeof(Filter.FilterMode), (string)element.Attribute("Mode")));
				foreach (XElement no in element.Elements("No"))
					filter.Datas[no.Value] = filter.SaveMode;
				filters[(string)element.Attribute("Category")] = filter;
			}
			return filters;
		}
	}
}
