namespace Filters.Extractor
{
	/// <summary>
	/// Définition d'une catégorie de filtre : its identifier and the columns it applies to.
	/// </summary>
	public class ExtractCategoryInfos
	{
		/// <summary>
		/// Identifiant, key of the category in Filters ("Magasin", "NUR_LIGVTE"...)
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// Columns, in any order, of the tables the category applies to.
		/// </summary>
		public ExtractFieldInfos[] ConcernedFields { get; set; }

		/// <summary>
		/// When the query holds several of the concerned columns, compare COALESCE of them all
		/// rather than the first one in the FROM clause.
		/// </summary>
		public bool Coalesce { get; set; }

		/// <summary>
		/// Set by callers; the SQL condition does not depend on it, so nothing reads it.
		/// </summary>
		public bool bNeedCache { get; set; }
	}
}
