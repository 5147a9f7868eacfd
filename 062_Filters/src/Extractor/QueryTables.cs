using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Filters.Extractor
{
	/// <summary>
	/// Tables de la clause FROM d'une requête, in their order, each with the alias the query
	/// gives it (its own name when none): "FROM magasin AS m LEFT JOIN societe s ON (...)" gives
	/// magasin/m, societe/s. A table named twice keeps its first alias. Subqueries are skipped.
	/// </summary>
	internal class QueryTables
	{
		private static readonly Regex _Tokens = new Regex(@"'(?:[^']|'')*'|""[^""]*""|[A-Za-z_][A-Za-z0-9_$]*(?:\.[A-Za-z_][A-Za-z0-9_$]*)*|\S");

		/// <summary>
		/// Mots qui finissent la clause FROM
		/// </summary>
		private static readonly HashSet<string> _End = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"WHERE", "GROUP", "ORDER", "LIMIT", "OFFSET", "HAVING", "WINDOW", "UNION", "EXCEPT", "INTERSECT", "FOR", ";"
		};

		/// <summary>
		/// Mots qui ne sont pas un alias
		/// </summary>
		private static readonly HashSet<string> _Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"ON", "USING", "LEFT", "RIGHT", "INNER", "OUTER", "FULL", "CROSS", "NATURAL", "JOIN", "LATERAL", "TABLESAMPLE"
		};

		private readonly List<KeyValuePair<string, string>> _Tables = new List<KeyValuePair<string, string>>();

		/// <summary>
		/// Table (lower case) and alias, in FROM order
		/// </summary>
		public List<KeyValuePair<string, string>> Tables
		{
			get
			{
				return _Tables;
			}
		}

		public QueryTables(string Query)
		{
			List<string> tokens = new List<string>();
			foreach (Match match in _Tokens.Matches(Query ?? ""))
				tokens.Add(match.Value);

			int depth = 0;
			bool inFrom = false;
			bool expectTable = false;
			for (int i = 0; i < tokens.Count; i++)
			{
				string token = tokens[i];
				if (token == "(")
				{
					depth++;
					expectTable = false;
					continue;
				}
				if (token == ")")
				{
					depth--;
					continue;
				}
				if (depth > 0)
					continue;
				if (!inFrom)
				{
					inFrom = expectTable = token.Equals("FROM", StringComparison.OrdinalIgnoreCase);
					continue;
				}
				if (_End.Contains(token))
					break;
				if (token == "," || token.Equals("JOIN", StringComparison.OrdinalIgnoreCase))
				{
					expectTable = true;
					continue;
				}
				if (!expectTable || token.Equals("ONLY", StringComparison.OrdinalIgnoreCase) || token.Equals("LATERAL", StringComparison.OrdinalIgnoreCase))
					continue;

				expectTable = false;
				string table = token.Substring(token.LastIndexOf('.') + 1).ToLowerInvariant();
				string alias = table;
				if (i + 2 < tokens.Count && tokens[i + 1].Equals("AS", StringComparison.OrdinalIgnoreCase))
					alias = tokens[i += 2];
				else if (i + 1 < tokens.Count && _IsIdentifier(tokens[i + 1]) && !_Keywords.Contains(tokens[i + 1]) && !_End.Contains(tokens[i + 1]))
					alias = tokens[++i];
				if (!_Tables.Exists(t => t.Key == table))
					_Tables.Add(new KeyValuePair<string, string>(table, alias));
			}
		}

		private static bool _IsIdentifier(string Token)
		{
			return char.IsLetter(Token[0]) || Token[0] == '_';
		}
	}
}
