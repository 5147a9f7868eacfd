using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace RepCommon
{
	/// <summary>
	/// Schéma de la base : tables, vues et vues matérialisées du schéma public, avec leurs
	/// colonnes, index et clés étrangères.
	/// </summary>
	public class InfoTables : IEnumerable<InfoTable>
	{
		private readonly DescriptionCollection<InfoTable> _Tables = new DescriptionCollection<InfoTable>(t => t.Table);

		/// <summary>
		/// Erreurs permanentes relevées dans le schéma. No shipped code defines a check, so the
		/// list is always empty.
		/// </summary>
		public string[] SanityChecks { get; } = new string[0];

		public int Count => _Tables.Count;

		private InfoTables()
		{
		}

		/// <summary>
		/// Table du nom donné, null si elle n'existe pas.
		/// </summary>
		public InfoTable ReturnObject(string Table)
		{
			return _Tables.ReturnObject(Table);
		}

		public InfoTable ReturnObjectIfExists(string Table)
		{
			return ReturnObject(Table);
		}

		/// <summary>
		/// Longueur maximale du texte de la colonne: int.MaxValue for a text without limit, 0
		/// when the column is unknown or not text.
		/// </summary>
		public int TailleTextField(string Table, string Champ)
		{
			DescriptionChamp champ = ReturnObject(Table)?.Champs.ReturnObject(Champ);
			if (champ == null)
				return 0;
			return champ.Taille < 0 ? int.MaxValue : champ.Taille;
		}

		public IEnumerator<InfoTable> GetEnumerator()
		{
			return _Tables.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Lit le schéma public dans le catalogue du serveur.
		/// </summary>
		public static InfoTables GetShema(DbConnection SqlConnection)
		{
			var schema = new InfoTables();
			_ForEachRow(SqlConnection,
				"SELECT c.relname, c.relkind, pg_get_userbyid(c.relowner) FROM pg_class AS c JOIN pg_namespace AS n ON (n.oid = c.relnamespace) " +
				"WHERE n.nspname = 'public' AND c.relkind IN ('r', 'v', 'm') ORDER BY c.relname",
				r => schema._Tables.Add(new InfoTable
				{
					Table = r.GetString(0),
					TypeTable = r.GetChar(1) == 'r' ? TypeTable.Table : r.GetChar(1) == 'v' ? TypeTable.View : TypeTable.MaterializedView,
					Owner = r.GetString(2),
				}));

			// Column positions by attribute number, to translate the keys of the constraints.
			var positions = new Dictionary<string, Dictionary<short, int>>();
			_ForEachRow(SqlConnection,
				"SELECT c.relname, a.attnum, a.attname, format_type(a.atttypid, a.atttypmod), a.attnotnull, " +
				"CASE WHEN a.atttypid IN ('varchar'::regtype, 'bpchar'::regtype) AND a.atttypmod > 4 THEN a.atttypmod - 4 " +
				"WHEN a.atttypid IN ('varchar'::regtype, 'bpchar'::regtype, 'text'::regtype) THEN -1 ELSE 0 END " +
				"FROM pg_attribute AS a JOIN pg_class AS c ON (c.oid = a.attrelid) JOIN pg_namespace AS n ON (n.oid = c.relnamespace) " +
				"WHERE n.nspname = 'public' AND c.relkind IN ('r', 'v', 'm') AND a.attnum > 0 AND NOT a.attisdropped ORDER BY c.relname, a.attnum",
				r =>
				{
					InfoTable table = schema.ReturnObject(r.GetString(0));
					if (!positions.TryGetValue(table.Table, out Dictionary<short, int> byNum))
						positions.Add(table.Table, byNum = new Dictionary<short, int>());
					byNum.Add(r.GetInt16(1), table.Champs.Count);
					table.Champs.Add(new DescriptionChamp
					{
						Nom = r.GetString(2),
						Type = r.GetString(3),
						NotNull = r.GetBoolean(4),
						Taille = r.GetInt32(5),
					});
				});

			_ForEachRow(SqlConnection,
				"SELECT t.relname, i.relname FROM pg_index AS x JOIN pg_class AS i ON (i.oid = x.indexrelid) JOIN pg_class AS t ON (t.oid = x.indrelid) " +
				"JOIN pg_namespace AS n ON (n.oid = t.relnamespace) WHERE n.nspname = 'public' ORDER BY t.relname, i.relname",
				r => schema.ReturnObject(r.GetString(0))?.Index.Add(new DescriptionIndex { Nom = r.GetString(1) }));

			_ForEachRow(SqlConnection,
				"SELECT k.conname, c.relname, f.relname, k.conkey, k.confkey, k.convalidated FROM pg_constraint AS k " +
				"JOIN pg_class AS c ON (c.oid = k.conrelid) JOIN pg_class AS f ON (f.oid = k.confrelid) JOIN pg_namespace AS n ON (n.oid = c.relnamespace) " +
				"WHERE k.contype = 'f' AND n.nspname = 'public' AND f.relnamespace = n.oid ORDER BY c.relname, k.conname",
				r =>
				{
					string name = r.GetString(0), table = r.GetString(1), foreign = r.GetString(2);
					int[] keys = ((short[])r.GetValue(3)).Select(k => positions[table][k]).ToArray();
					int[] foreignKeys = ((short[])r.GetValue(4)).Select(k => positions[foreign][k]).ToArray();
					bool validated = r.GetBoolean(5);
					schema.ReturnObject(table).RelationMontante.Add(new DescriptionRelation
					{
						Name = name, IsValidated = validated, ForeignTable = foreign, Index = keys, ForeignIndex = foreignKeys,
					});
					schema.ReturnObject(foreign)?.RelationDescendante.Add(new DescriptionRelation
					{
						Name = name, IsValidated = validated, ForeignTable = table, Index = foreignKeys, ForeignIndex = keys,
					});
				});
			return schema;
		}

		private static void _ForEachRow(DbConnection SqlConnection, string Query, Action<DbDataReader> Row)
		{
			using (DbCommand command = SqlConnection.CreateCommand())
			{
				command.CommandText = Query;
				using (DbDataReader reader = command.ExecuteReader())
					while (reader.Read())
						Row(reader);
			}
		}
	}
}
