using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.Globalization;
using System.Linq;
using NetworkLayer.Utilitaires;
using Npgsql;

namespace RepCommon
{
	/// <summary>
	/// Mise en forme des valeurs pour le texte SQL, et création des connexions.
	/// </summary>
	public static partial class StringSQL
	{
		/// <summary>
		/// Type de serveur de bases de données
		/// </summary>
		public enum BaseType
		{
			Unknown = 0,
			Postgres = 1,
			PostgreSQL = Postgres,
		}

		/// <summary>
		/// Erreurs SQL que les appelants savent reconnaître
		/// </summary>
		public enum SqlCommonError
		{
			Unknown = 0,
			ReaderCrashByMissingTableOrColumn,
			IndexAlreadyExist,
		}

		/// <summary>
		/// The protocols "postgres", "postgresql" and "pgsql" (any case), or none, name a
		/// PostgreSQL server.
		/// </summary>
		public static BaseType GetConnectionType(VNWURL Url)
		{
			switch ((Url?.Protocol ?? "").ToLowerInvariant())
			{
				case "":
				case "postgres":
				case "postgresql":
				case "pgsql":
					return BaseType.Postgres;
				default:
					return BaseType.Unknown;
			}
		}

		/// <summary>
		/// Crée une connexion (fermée) vers la base indiquée ; null si le serveur n'est pas géré.
		/// Path is the database name. Npgsql's own pooling is off, because SqlConnectionsPool
		/// keeps the connections and a Close must really close them.
		/// </summary>
		public static NpgsqlConnection CreateConnection(VNWURL Url)
		{
			if (GetConnectionType(Url) != BaseType.Postgres)
				return null;
			var builder = new NpgsqlConnectionStringBuilder
			{
				Host = Url.Host,
				Database = Url.Path,
				Username = Url.User,
				Pooling = false,
			};
			if (Url.Port > 0)
				builder.Port = Url.Port;
			if (!string.IsNullOrEmpty(Url.Password))
				builder.Password = Url.Password;
			return new NpgsqlConnection(builder.ConnectionString);
		}

		/// <summary>
		/// Classe une erreur du serveur d'après son code SQLSTATE.
		/// </summary>
		public static SqlCommonError GetSqlCommonError(this DbException Error)
		{
			switch ((Error as PostgresException)?.SqlState)
			{
				case PostgresErrorCodes.UndefinedTable:
				case PostgresErrorCodes.UndefinedColumn:
					return SqlCommonError.ReaderCrashByMissingTableOrColumn;
				case PostgresErrorCodes.DuplicateTable:
					return SqlCommonError.IndexAlreadyExist;
				default:
					return SqlCommonError.Unknown;
			}
		}

		/// <summary>
		/// Doubles the single quotes, for a value put between quotes in SQL text: "l'eau" gives
		/// "l''eau".
		/// </summary>
		public static string AddSlash(this string Value)
		{
			return Value?.Replace("'", "''");
		}

		/// <summary>
		/// Example: 15 March 2024 gives "2024-03-15".
		/// </summary>
		public static string FormatSQLDate(this DateTime Date)
		{
			return Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Example: 15 March 2024 at 08:05:09 gives "2024-03-15 08:05:09".
		/// </summary>
		public static string FormatSQLDateTime(this DateTime Date)
		{
			return Date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Reads a date as PostgreSQL writes it ("2024-03-15", "2024-03-15 08:05:09.123"), or as
		/// FormatSQLDateTime writes it.
		/// </summary>
		public static DateTime FromSQLDateTime(this string Value)
		{
			return DateTime.Parse(Value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
		}

		/// <summary>
		/// Lit une date UTC écrite "2019-01-01 00:00:00" (or as FromSQLDateTime reads it), as
		/// UTC; a text that is not a date throws.
		/// </summary>
		public static DateTime FromSQLUDateTime(this string Value)
		{
			return DateTime.SpecifyKind(FromSQLDateTime(Value), DateTimeKind.Utc);
		}

		/// <summary>
		/// Numéro de téléphone tel qu'on l'enregistre : without the spaces, dots, dashes and
		/// slashes it is written with; "06 12.34-56 78" gives "0612345678".
		/// </summary>
		public static string PhoneNumberToSQL(this string Value)
		{
			return Value?.Replace(" ", "").Replace(".", "").Replace("-", "").Replace("/", "");
		}

		/// <summary>
		/// Doubles the backslashes, for a text put in SQL (standard or LIKE) without its
		/// backslashes being read as escapes: "a\b" gives "a\\b".
		/// </summary>
		public static string EncodeSlash(this string Value)
		{
			return Value?.Replace("\\", "\\\\");
		}

		/// <summary>
		/// Undoes EncodeSlash: "a\\b" gives "a\b".
		/// </summary>
		public static string DecoSlash(this string Value)
		{
			return Value?.Replace("\\\\", "\\");
		}

		/// <summary>
		/// Example: 1234.50m gives "1234.50".
		/// </summary>
		public static string FormatSQLDecimal(this decimal Value)
		{
			return Value.ToString(CultureInfo.InvariantCulture);
		}

		public static string FormatSQLDouble(this double Value)
		{
			return Value.ToString("R", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Tableau de nombres sous la forme que PostgreSQL lit pour une colonne tableau : { 1, 2.5 }
		/// gives "{1,2.5}", an empty array "{}", a null element NULL.
		/// </summary>
		public static string FormatSQLNumericArray(this Array Values)
		{
			return "{" + string.Join(",", Values.Cast<object>().Select(v => v == null || v is DBNull ? "NULL" : Convert.ToString(v, CultureInfo.InvariantCulture))) + "}";
		}

		/// <summary>
		/// Liste pour une clause IN : les nombres tels quels, tout autre valeur entre quotes.
		/// Example: { 16384, 32768 } gives "16384, 32768" and { "16384", "l'a" } gives
		/// "'16384', 'l''a'". An empty list gives "NULL", so "IN (NULL)" matches no row.
		/// </summary>
		public static string GenerationIN<T>(this IEnumerable<T> Values)
		{
			return _JoinIN(Values.Cast<object>().Select(v =>
			{
				TypeCode type = Convert.GetTypeCode(v);
				string text = Convert.ToString(v, CultureInfo.InvariantCulture);
				return type >= TypeCode.SByte && type <= TypeCode.Decimal ? text : "'" + AddSlash(text) + "'";
			}));
		}

		/// <summary>
		/// Liste pour une clause IN, chaque valeur entre quotes : { "a", "b" } gives "'a', 'b'".
		/// </summary>
		public static string GenerationINCote<T>(this IEnumerable<T> Values)
		{
			return _JoinIN(Values.Cast<object>().Select(v => "'" + AddSlash(Convert.ToString(v, CultureInfo.InvariantCulture)) + "'"));
		}

		/// <summary>
		/// Image d'un texte base64 (a photo stored in the base); null for a null or empty text.
		/// </summary>
		public static System.Drawing.Image ImgFromBase64(string Base64)
		{
			if (string.IsNullOrEmpty(Base64))
				return null;
			return System.Drawing.Image.FromStream(new System.IO.MemoryStream(Convert.FromBase64String(Base64)));
		}

		private static string _JoinIN(IEnumerable<string> Items)
		{
			string list = string.Join(", ", Items);
			return list == "" ? "NULL" : list;
		}

		/// <summary>
		/// Image of a base64 string reduced, keeping its proportions, to fit in OutSize, which is
		/// set to the size it takes; null for an empty string.
		/// </summary>
		public static Image ImgFromBase64(string Base64, ref SizeF OutSize)
		{
			Image image = ImgFromBase64(Base64);
			if (image == null)
				return null;
			float scale = System.Math.Min(1f, System.Math.Min(OutSize.Width / image.Width, OutSize.Height / image.Height));
			OutSize = new SizeF(image.Width * scale, image.Height * scale);
			if (scale >= 1f)
				return image;
			Bitmap reduced = new Bitmap(image, (int)System.Math.Max(1, OutSize.Width), (int)System.Math.Max(1, OutSize.Height));
			image.Dispose();
			return reduced;
		}
	}
}
