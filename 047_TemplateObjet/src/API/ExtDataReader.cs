/*
 * Extension methods that read IDataReader columns by name instead of by ordinal. Each method
 * resolves the name with GetOrdinal. The Opt variants turn a database NULL into null, while the
 * plain typed getters read the value with no NULL check.
 */
using System;
using System.Data;
using System.Data.Common;

namespace TemplateObjet.API
{
	public static class ExtDataReader
	{
		public static object GetValue(this IDataReader data, string columnName)
		{
			var idx = data.GetOrdinal(columnName);
			// NULL comes back as a C# null instead of DBNull.Value.
			return data.IsDBNull(idx) ? null : data.GetValue(idx);
		}
		public static string GetFirstNonEmpty(this IDataReader data, params string[] columnsName)
		{

			// Reads each listed column as a string, in order. It returns the first one with
			// non-whitespace text, untrimmed, or null if every column is NULL or blank.
			foreach (var columname in columnsName)
			{
				// A NULL column counts as empty.
				var idx = data.GetOrdinal(columname);
				var val = data.IsDBNull(idx) ? null : data.GetString(idx);

				if (val != null && val.Trim() != "")
					return val;
			}
			return null;
		}
		public static string GetString(this IDataReader data, string columnName)
		{
			// Reads the column as a string with no NULL check, unlike GetStringNotNull.
			return data.GetString(data.GetOrdinal(columnName));
		}

		public static string GetStringNotNull(this IDataReader data, string columnName)
		{
			// Maps a NULL column to the empty string, so callers never get null.
			var idx = data.GetOrdinal(columnName);
			var val = data.IsDBNull(idx) ? null : data.GetString(idx);
			if (val == null)
				return "";
			return val;
		}

		public static bool GetBoolean(this IDataReader data, string columnName)
		{
			return data.GetBoolean(data.GetOrdinal(columnName));
		}

		public static decimal GetDecimal(this IDataReader data, string columnName)
		{
			return data.GetDecimal(data.GetOrdinal(columnName));
		}

		public static Int16 GetInt16(this IDataReader data, string columnName)
		{
			return data.GetInt16(data.GetOrdinal(columnName));
		}

		public static int GetInt32(this IDataReader data, string columnName)
		{
			return data.GetInt32(data.GetOrdinal(columnName));
		}

		public static Int64 GetInt64(this IDataReader data, string columnName)
		{
			return data.GetInt64(data.GetOrdinal(columnName));
		}

		public static UInt64 GetUInt64(this IDataReader data, string columnName)
		{
			// Reads the column as text and parses it with Convert.ToUInt64, so the column must
			// hold a decimal number string rather than a numeric type.
			return Convert.ToUInt64(data.GetString(data.GetOrdinal(columnName)));
		}

		public static DateTime GetDateTime(this IDataReader data, string columnName)
		{
			var idx = data.GetOrdinal(columnName);
			// A NULL column gives new DateTime(), which is DateTime.MinValue, not null; use
			// GetOptDateTime to tell NULL apart.
			return (data.IsDBNull(idx) || data.GetValue(idx) == null) ? new DateTime() : data.GetDateTime(idx);
		}

		public static DateTime? GetOptDateTime(this IDataReader data, string columnName)
		{
			var idx = data.GetOrdinal(columnName);
			return (data.IsDBNull(idx) || data.GetValue(idx) == null) ? (DateTime?)null : data.GetDateTime(idx);
		}

		public static bool? GetOptBoolean(this IDataReader data, string columnName)
		{
			var idx = data.GetOrdinal(columnName);
			return (data.IsDBNull(idx) || data.GetValue(idx) == null) ? (bool?)null : data.GetBoolean(idx);
		}

		public static decimal? GetOptDecimal(this IDataReader data, string columnName)
		{
			var idx = data.GetOrdinal(columnName);
			return (data.IsDBNull(idx) || data.GetValue(idx) == null) ? (decimal?)null : data.GetDecimal(idx);
		}

		public static Int16? GetOptInt16(this IDataReader data, string columnName)
		{
			var idx = data.GetOrdinal(columnName);
			return (data.IsDBNull(idx) || data.GetValue(idx) == null) ? (Int16?)null : data.GetInt16(idx);
		}

		public static int? GetOptInt32(this IDataReader data, string columnName)
		{
			var idx = data.GetOrdinal(columnName);
			return (data.IsDBNull(idx) || data.GetValue(idx) == null) ? (int?)null : data.GetInt32(idx);
		}

		public static Int64? GetOptInt64(this IDataReader data, string columnName)
		{
			var idx = data.GetOrdinal(columnName);
			return (data.IsDBNull(idx) || data.GetValue(idx) == null) ? (Int64?)null : data.GetInt64(idx);
		}
		public static UInt64? GetOptUInt64(this IDataReader data, string columnName)
		{
			var idx = data.GetOrdinal(columnName);
			// Same text-then-parse rule as GetUInt64, but NULL gives null.
			return (data.IsDBNull(idx) || data.GetValue(idx) == null) ? (UInt64?)null : Convert.ToUInt64(data.GetString(idx));
		}
	}
}
