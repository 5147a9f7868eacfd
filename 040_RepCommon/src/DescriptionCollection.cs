using System;
using System.Collections.Generic;

namespace RepCommon
{
	/// <summary>
	/// Liste d'éléments du schéma retrouvés par leur nom, sans tenir compte de la casse.
	/// </summary>
	public class DescriptionCollection<T> : List<T> where T : class
	{
		private readonly Func<T, string> _GetNom;

		internal DescriptionCollection(Func<T, string> GetNom)
		{
			_GetNom = GetNom;
		}

		/// <summary>
		/// Position de l'élément, -1 s'il n'existe pas.
		/// </summary>
		public int ReturnPos(string Nom)
		{
			return FindIndex(item => string.Equals(_GetNom(item), Nom, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Elément du nom donné, null s'il n'existe pas.
		/// </summary>
		public T ReturnObject(string Nom)
		{
			int pos = ReturnPos(Nom);
			return pos < 0 ? null : this[pos];
		}
	}
}
