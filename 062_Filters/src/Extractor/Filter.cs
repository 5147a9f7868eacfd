using System.Collections.Generic;

namespace Filters.Extractor
{
	/// <summary>
	/// Sélection sur une dimension (Magasin, Societe, Pays, Monnaie...) : the numbers kept or
	/// left out. In Include mode only the numbers listed in Datas pass; in Exclude mode every
	/// number passes but those listed. Each entry of Datas carries the mode of the filter.
	/// </summary>
	public class Filter
	{
		public enum FilterMode
		{
			Include,
			Exclude
		}

		private readonly Dictionary<string, FilterMode> _Datas = new Dictionary<string, FilterMode>();

		/// <summary>
		/// Numéros listés, each with the filter's mode
		/// </summary>
		public Dictionary<string, FilterMode> Datas
		{
			get
			{
				return _Datas;
			}
		}

		/// <summary>
		/// Mode of the list: Include keeps the listed numbers only, Exclude keeps all the others.
		/// </summary>
		public FilterMode SaveMode { get; private set; }

		public Filter(FilterMode SaveMode)
		{
			this.SaveMode = SaveMode;
		}

		/// <summary>
		/// Tout passe : Exclude mode with an empty list.
		/// </summary>
		public void IncludeAll()
		{
			SaveMode = FilterMode.Exclude;
			_Datas.Clear();
		}

		/// <summary>
		/// Rien ne passe : Include mode with an empty list.
		/// </summary>
		public void ExcludeAll()
		{
			SaveMode = FilterMode.Include;
			_Datas.Clear();
		}

		/// <summary>
		/// Fait passer le numéro : listed in Include mode, taken off the list in Exclude mode.
		/// </summary>
		public void Include(string No)
		{
			if (SaveMode == FilterMode.Include)
				_Datas[No] = FilterMode.Include;
			else
				_Datas.Remove(No);
		}

		/// <summary>
		/// Écarte le numéro : listed in Exclude mode, taken off the list in Include mode.
		/// </summary>
		public void Exclude(string No)
		{
			if (SaveMode == FilterMode.Exclude)
				_Datas[No] = FilterMode.Exclude;
			else
				_Datas.Remove(No);
		}

		/// <summary>
		/// Le numéro est écarté : unlisted in Include mode, listed in Exclude mode.
		/// </summary>
		public bool IsFiltered(string No)
		{
			return _Datas.ContainsKey(No) == (SaveMode == FilterMode.Exclude);
		}
	}
}
