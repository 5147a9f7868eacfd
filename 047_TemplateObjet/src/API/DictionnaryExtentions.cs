/*
 * Compares two dictionaries by content. They are equal when they are the same reference, or when
 * both are non-null with equal counts and every key of the first is in the second with a value
 * that is equal under the default comparer.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;



namespace TemplateObjet.API
{
	public static class DictionnaryExtentions
	{
		public static bool DictionaryEquals<TKey, TValue>(this Dictionary<TKey, TValue> first, Dictionary<TKey, TValue> second)
		{
			if (ReferenceEquals(first, second))
				return true;
			if ((first == null) || (second == null))
				return false;
			if (first.Count != second.Count)
				return false;

			var valueComparer = EqualityComparer<TValue>.Default;

			foreach (KeyValuePair<TKey, TValue> kvp in first)
			{
				TValue secondValue;
				if (!second.TryGetValue(kvp.Key, out secondValue))
					return false;
				if (!valueComparer.Equals(kvp.Value, secondValue))
					return false;
			}
			return true;
		}
	}
}
