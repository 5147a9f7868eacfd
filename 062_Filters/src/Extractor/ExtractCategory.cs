using System.Collections.Generic;
using RepCommon;

namespace Filters.Extractor
{
	/// <summary>
	/// Catégorie de filtre qu'un FilterComponent sait appliquer à une requête.
	/// </summary>
	public class ExtractCategory
	{
		private readonly ExtractCategoryInfos _Infos;

		public ExtractCategory(ExtractCategoryInfos Infos)
		{
			_Infos = Infos;
		}

		public ExtractCategoryInfos Infos
		{
			get
			{
				return _Infos;
			}
		}

		public string Id
		{
			get
			{
				return _Infos.Id;
			}
		}

		/// <summary>
		/// Condition SQL of the filter on the query's tables: "m.no_magasin IN ('1', '2')" in
		/// Include mode, "m.no_magasin NOT IN ('3')" in Exclude mode (rows with a NULL column are
		/// then left out too), "false" for an empty Include list. Null when the filter keeps
		/// everything or when no concerned table is in the query. The column is that of the first
		/// concerned table in the FROM clause, or COALESCE of all of them with Coalesce.
		/// </summary>
		internal string GetSQLFilter(QueryTables Tables, Filter Filter)
		{
			if (Filter.SaveMode == Filter.FilterMode.Exclude && Filter.Datas.Count == 0)
				return null;

			List<string> expressions = new List<string>();
			foreach (KeyValuePair<string, string> table in Tables.Tables)
			{
				foreach (ExtractFieldInfos field in _Infos.ConcernedFields)
				{
					if (string.Equals(field.Table, table.Key, System.StringComparison.OrdinalIgnoreCase))
						expressions.Add(field.GetSqlExpression(table.Value));
				}
			}
			if (expressions.Count == 0)
				return null;

			string expression = _Infos.Coalesce && expressions.Count > 1 ? "COALESCE(" + string.Join(", ", expressions) + ")" : expressions[0];
			if (Filter.SaveMode == Filter.FilterMode.Include)
				return Filter.Datas.Count == 0 ? "false" : expression + " IN (" + StringSQL.GenerationIN(Filter.Datas.Keys) + ")";
			return expression + " NOT IN (" + StringSQL.GenerationIN(Filter.Datas.Keys) + ")";
		}
	}
}
