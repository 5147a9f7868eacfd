/*
 * Loads bank records, each with its country, from the banque table left-joined to pays, and
 * exposes them as read-only objects. GetSqlFields builds the column list and prefixes every output
 * column with the table alias, so several entities can share one result row. _GetQuery wraps that
 * list using alias b for the bank and p for the country. CreateFromNos runs the query through
 * SQLDirectReader, whose DatasTraitment callback turns each row into an object and adds it to the
 * list passed in ContextData. CreateFromDataReader is public, so larger queries that embed these
 * columns under other aliases can build banks from their own rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TemplateObjet;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;
using System.Data;
using System.Data.Common;
using RepGestionSQL;
using RepCommon;

namespace InfosReaders
{
	public class InfosBanque
	{
		#region Proprietes
		private string _NoBanque = "";
		public string NoBanque { get { return _NoBanque; } }

		private string _Nom = "";
		public string Nom { get { return _Nom; } }

		private string _Adresse1 = "";
		public string Adresse1 { get { return _Adresse1; } }

		private string _Adresse2 = "";
		public string Adresse2 { get { return _Adresse2; } }

		private string _Adresse3 = "";
		public string Adresse3 { get { return _Adresse3; } }

		private string _CP = "";
		public string CP { get { return _CP; } }

		private string _Ville = "";
		public string Ville { get { return _Ville; } }

		private int _Flag = 0;
		public int Flag { get { return _Flag; } }

		private InfosPays _Pays = InfosPays.Empty;
		public InfosPays Pays { get { return _Pays; } }

		/// <summary>
		/// Each access builds a new blank instance with empty strings and a zero flag, so two reads
		/// give two distinct objects.
		/// </summary>
		public static InfosBanque Empty { get { return new InfosBanque(); } }
		#endregion
		#region Constructeurs
		private InfosBanque() { }
		#endregion
		#region SQL
		public static string GetSqlFields(string banque_alias, string banquepays_alias)
		{
			// For ("b", "p") this gives "b.no_banque AS b_no_banque, ..., b.flag AS b_flag, "
			// followed by the country columns for p. The AS names are the ones
			// CreateFromDataReader looks up with GetOrdinal, so the two must change together.
			return string.Format(
				"{0}.no_banque AS {0}_no_banque, {0}.nom AS {0}_nom"
				+ ", {0}.adresse1 AS {0}_adresse1, {0}.adresse2 AS {0}_adresse2, {0}.adresse3 AS {0}_adresse3, {0}.code_postal AS {0}_code_postal,"
				+ " {0}.ville AS {0}_ville, {0}.flag AS {0}_flag, {1}",
				banque_alias,
				InfosPays.GetSqlFields(banquepays_alias)
			);
		}
		#endregion
		#region CreateFromNo
		public static InfosBanque CreateFromNo(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool, string No)
		{
			InfosBanque[] res = CreateFromNos(LoadingTraitment, SqlPool, No);
			// Returns null rather than Empty when no row matched the number.
			if (res.Length < 1)
				return null;
			return res[0];
		}
		private static string _GetQuery(string Where)
		{
			// The WHERE clause filters the bank's no_banque on the list produced by
			// StringSQL.GenerationIN.
			return "SELECT "
					+ GetSqlFields("b", "p")
					+ " FROM banque AS b LEFT JOIN pays AS p ON (p.no_pays = b.no_pays)"
					+ " WHERE no_banque IN (" + Where + ")";
		}
		public static InfosBanque[] CreateFromNos(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool, params string[] Nos)
		{
			SQLDirectReader reader = new SQLDirectReader(SqlPool, _GetQuery(StringSQL.GenerationIN(Nos)));
			List<InfosBanque> list_reponses = new List<InfosBanque>();
			// The handler is static, so ContextData is how it reaches this call's list; each call
			// makes its own reader and list.
			reader.ContextData = list_reponses;
			reader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(loadFromNo_DatasTraitment);
			reader.Execute(LoadingTraitment);
			return list_reponses.ToArray();
		}

		public static InfosBanque CreateFromNo(ProgressTraitment LoadingTraitment, DbConnection SqlConnection, string No)
		{
			InfosBanque[] res = CreateFromNos(LoadingTraitment, SqlConnection, No);
			if (res.Length < 1)
				return null;
			return res[0];
		}
		public static InfosBanque[] CreateFromNos(ProgressTraitment LoadingTraitment, DbConnection SqlConnection, params string[] Nos)
		{
			SQLDirectReader reader = new SQLDirectReader(SqlConnection, _GetQuery(StringSQL.GenerationIN(Nos)));
			List<InfosBanque> list_reponses = new List<InfosBanque>();
			reader.ContextData = list_reponses;
			reader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(loadFromNo_DatasTraitment);
			reader.Execute(LoadingTraitment);
			return list_reponses.ToArray();
		}
		private static void loadFromNo_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
		{
			List<InfosBanque> list_reponses = (List<InfosBanque>)Reader.ContextData;
			// A new deduplicator per result set, so rows naming the same country share one
			// InfosPays object, but only within this load.
			InfosReaderAntiDoubleInstance antiDoubleInstances = new InfosReaderAntiDoubleInstance();
			while (SqlDataResult.DataReader.Read())
			{
				Reader.CancelCheck();
				list_reponses.Add(CreateFromDataReader("b", "p", SqlDataResult.DataReader, antiDoubleInstances));
			}
		}

		public static InfosBanque CreateFromDataReader(string banque_alias, string banquepays_alias, IDataReader DataReader, InfosReaderAntiDoubleInstance antiDoubleInstances)
		{
			InfosBanque banque = new InfosBanque();
			// The column names here must match the AS names built by GetSqlFields for the same
			// alias.
			banque._NoBanque = DataReader.GetString(DataReader.GetOrdinal(banque_alias + "_no_banque"));
			banque._Nom = DataReader.GetString(DataReader.GetOrdinal(banque_alias + "_nom"));
			banque._Adresse1 = DataReader.GetString(DataReader.GetOrdinal(banque_alias + "_adresse1"));
			banque._Adresse2 = DataReader.GetString(DataReader.GetOrdinal(banque_alias + "_adresse2"));
			banque._Adresse3 = DataReader.GetString(DataReader.GetOrdinal(banque_alias + "_adresse3"));
			banque._CP = DataReader.GetString(DataReader.GetOrdinal(banque_alias + "_code_postal"));
			banque._Ville = DataReader.GetString(DataReader.GetOrdinal(banque_alias + "_ville"));
			// The flag column is read as Int32.
			banque._Flag = DataReader.GetInt32(DataReader.GetOrdinal(banque_alias + "_flag"));
			
			banque._Pays = InfosPays.CreateFromDataReader(banquepays_alias, DataReader);
			// With a null antiDoubleInstances each bank keeps its own country object.
			if (antiDoubleInstances != null)
				banque._Pays = antiDoubleInstances.MakeUnique(banque._Pays);
			return banque;
		}
		#endregion
		#region Affichage
		/// <summary>
		/// Display text is the bank name passed through FormatString.Style.
		/// </summary>
		public override string ToString()
		{
			return FormatString.Style(_Nom);
		}

		public string ToString(IParamsValues UserParams)
		{
			return FormatString.Style(_Nom);
		}
		#endregion
	}
}
