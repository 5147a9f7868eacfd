using System.Text.RegularExpressions;

namespace Filters.Extractor
{
	/// <summary>
	/// Colonne d'une table sur laquelle porte une catégorie : the numbers of the category are
	/// compared with Table.Field, or with ExField when given.
	/// </summary>
	public class ExtractFieldInfos
	{
		public string Table { get; set; }

		public string Field { get; set; }

		/// <summary>
		/// Expression compared instead of the column, written with the table's name, such as
		/// "ligvte.no_ligvte &amp; 3"; the name is changed to the alias the query gives the table.
		/// </summary>
		public string ExField { get; set; }

		public ExtractFieldInfos(string Table, string Field)
		{
			this.Table = Table;
			this.Field = Field;
		}

		/// <summary>
		/// Expression SQL pour la table nommée Alias dans la requête
		/// </summary>
		internal string GetSqlExpression(string Alias)
		{
			if (string.IsNullOrEmpty(ExField))
				return Alias + "." + Field;
			return "(" + Regex.Replace(ExField, @"\b" + Regex.Escape(Table) + @"\.", Alias + ".", RegexOptions.IgnoreCase) + ")";
		}
	}
}
