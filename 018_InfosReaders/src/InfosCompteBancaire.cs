/*
 * Loads bank accounts together with their bank and that bank's country in one query, with
 * comptebanque left-joined to banque and then to pays. The column lists nest: the account's
 * GetSqlFields appends InfosBanque.GetSqlFields, which appends the country's, each under its own
 * alias. CreateFromNos runs the query through SQLDirectReader, and its row callback shares one
 * InfosReaderAntiDoubleInstance across all rows, so accounts at the same bank point to one
 * InfosBanque and one InfosPays. CreateFromDataReader builds the bank only when the bank columns
 * hold data.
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
	public class InfosCompteBancaire
	{
		#region Proprietes

		private string _NoCompteBancaire = "";
		public string NoCompteBancaire { get { return _NoCompteBancaire; } }

		private string _Nom = "";
		public string Nom { get { return _Nom; } }

		private string _Domiciliation = "";
		public string Domiciliation { get { return _Domiciliation; } }

		private string _CodeBanque = "";
		public string CodeBanque { get { return _CodeBanque; } }

		private string _CodeGuichet = "";
		public string CodeGuichet { get { return _CodeGuichet; } }
	
		private string _NumeroCompte = "";
		public string NumeroCompte { get { return _NumeroCompte; } }

		private string _CleRIB = "";
		public string CleRIB { get { return _CleRIB; } }

		/// <summary>
		/// Joins the four parts with single spaces. For example "12345", "00012", "0001234567X" and
		/// "21" give "12345 00012 0001234567X 21". Blank parts keep their spaces, so a blank
		/// account yields three spaces.
		/// </summary>
		public string RIB { get { return _CodeBanque + " " + _CodeGuichet + " " + _NumeroCompte + " " + _CleRIB; } }

		private int _TypeBanque = 0;
		public int TypeBanque { get { return _TypeBanque; } }

		private int _Flag = 0;
		public int Flag { get { return _Flag; } }	

		/// <summary>
		/// Starts as a fresh InfosBanque.Empty and stays so when the row carries no bank data.
		/// </summary>
		private InfosBanque _Banque = InfosBanque.Empty;
		public InfosBanque Banque { get { return _Banque; } }

		public static InfosCompteBancaire Empty { get { return new InfosCompteBancaire(); } }
		#endregion
		#region Constructeurs
		private InfosCompteBancaire() { }
		#endregion
		#region SQL
		public static string GetSqlFields(string compte_alias, string banque_alias, string banquepays_alias)
		{
			// For ("c", "b", "p") the c_ account columns come first, then the b_ bank columns,
			// then the p_ country columns, all in one flat list.
			return string.Format(
				"{0}.no_comptebanque AS {0}_no_comptebanque, {0}.nom AS {0}_nom, {0}.domiciliation AS {0}_domiciliation"
				+ ", {0}.codebanque AS {0}_codebanque, {0}.codeguichet AS {0}_codeguichet, {0}.numerocompte AS {0}_numerocompte, {0}.clerib AS {0}_clerib"
				+ ", {0}.typebanque AS {0}_typebanque, {0}.flag AS {0}_flag"
				+ ", {1}",
				compte_alias,
				InfosBanque.GetSqlFields(banque_alias, banquepays_alias)
			);
		}
		#endregion
		#region CreateFromNo
		public static InfosCompteBancaire CreateFromNo(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool, string No)
		{
			InfosCompteBancaire[] res = CreateFromNos(LoadingTraitment, SqlPool, No);
			// Returns null rather than Empty when no account matched.
			if (res.Length < 1)
				return null;
			return res[0];
		}
		private static string _GetQuery(string Where)
		{
			// The LEFT JOINs keep an account whose bank is missing; its b_ and p_ columns then
			// come back null.
			return "SELECT "
					+ GetSqlFields("c", "b", "p")
					+ " FROM comptebanque AS c "
					+ "LEFT JOIN banque AS b ON (b.no_banque = c.no_banque) "
					+ "LEFT JOIN pays AS p ON (p.no_pays = b.no_pays)"
					+ " WHERE no_comptebanque IN (" + Where + ")";
		}
		public static InfosCompteBancaire[] CreateFromNos(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool, params string[] Nos)
		{
			SQLDirectReader reader = new SQLDirectReader(SqlPool, _GetQuery(StringSQL.GenerationIN(Nos)));
			List<InfosCompteBancaire> list_reponses = new List<InfosCompteBancaire>();
			reader.ContextData = list_reponses;
			reader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(loadFromNo_DatasTraitment);
			reader.Execute(LoadingTraitment);
			return list_reponses.ToArray();
		}

		public static InfosCompteBancaire CreateFromNo(ProgressTraitment LoadingTraitment, DbConnection SqlConnection, string No)
		{
			InfosCompteBancaire[] res = CreateFromNos(LoadingTraitment, SqlConnection, No);
			if (res.Length < 1)
				return null;
			return res[0];
		}
		public static InfosCompteBancaire[] CreateFromNos(ProgressTraitment LoadingTraitment, DbConnection SqlConnection, params string[] Nos)
		{
			SQLDirectReader reader = new SQLDirectReader(SqlConnection, _GetQuery(StringSQL.GenerationIN(Nos)));
			List<InfosCompteBancaire> list_reponses = new List<InfosCompteBancaire>();
			reader.ContextData = list_reponses;
			reader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(loadFromNo_DatasTraitment);
			reader.Execute(LoadingTraitment);
			return list_reponses.ToArray();
		}
		private static void loadFromNo_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
		{
			List<InfosCompteBancaire> list_reponses = (List<InfosCompteBancaire>)Reader.ContextData;
			// Shared across every row of this result set, so a bank or country repeated across
			// accounts is built once and reused.
			InfosReaderAntiDoubleInstance antiDoubleInstances = new InfosReaderAntiDoubleInstance();
			while (SqlDataResult.DataReader.Read())
			{
				Reader.CancelCheck();
				list_reponses.Add(CreateFromDataReader("c", "b", "p", SqlDataResult.DataReader, antiDoubleInstances));
			}
		}

		/// <summary>
		/// Scans every column and returns true at the first column whose name starts with the alias
		/// plus "_", ignoring case, and whose value is not null. With alias "b", a non-null b_nom
		/// gives true. If every b_ column is null, as when the left join found no bank, it gives
		/// false.
		/// </summary>
		private static bool _HasBanque(string banque_alias, IDataReader DataReader)
		{
			string prefix = banque_alias + "_";
			for (int i = 0; i < DataReader.FieldCount; i++)
				if (DataReader.GetName(i).StartsWith(prefix, System.StringComparison.OrdinalIgnoreCase) && !DataReader.IsDBNull(i))
					return true;
			return false;
		}

		public static InfosCompteBancaire CreateFromDataReader(string compte_alias, string banque_alias, string banquepays_alias, IDataReader DataReader, InfosReaderAntiDoubleInstance antiDoubleInstances)
		{
			InfosCompteBancaire comptebanque = new InfosCompteBancaire();
			// Account columns are read whatever the bank columns hold.
			comptebanque._NoCompteBancaire = DataReader.GetString(DataReader.GetOrdinal(compte_alias + "_no_comptebanque"));
			comptebanque._Nom = DataReader.GetString(DataReader.GetOrdinal(compte_alias + "_nom"));
			comptebanque._Domiciliation = DataReader.GetString(DataReader.GetOrdinal(compte_alias + "_domiciliation"));
			comptebanque._CodeBanque = DataReader.GetString(DataReader.GetOrdinal(compte_alias + "_codebanque"));
			comptebanque._CodeGuichet = DataReader.GetString(DataReader.GetOrdinal(compte_alias + "_codeguichet"));
			comptebanque._NumeroCompte = DataReader.GetString(DataReader.GetOrdinal(compte_alias + "_numerocompte"));
			comptebanque._CleRIB = DataReader.GetString(DataReader.GetOrdinal(compte_alias + "_clerib"));
			comptebanque._TypeBanque = DataReader.GetInt32(DataReader.GetOrdinal(compte_alias + "_typebanque"));
			comptebanque._Flag = DataReader.GetInt32(DataReader.GetOrdinal(compte_alias + "_flag"));
			// Computed once and used for both the build and the dedup step.
			bool hasBanque = _HasBanque(banque_alias, DataReader);
			if (hasBanque)
				comptebanque._Banque = InfosBanque.CreateFromDataReader(banque_alias, banquepays_alias, DataReader, antiDoubleInstances);
			if (hasBanque && antiDoubleInstances != null)
				comptebanque._Banque = antiDoubleInstances.MakeUnique(comptebanque._Banque);
			return comptebanque;
		}
		#endregion
		#region Affichage
		public override string ToString()
		{
			// Display text is the account name passed through FormatString.Style.
			return FormatString.Style(_Nom);
		}

		public string ToString(IParamsValues UserParams)
		{
			return FormatString.Style(_Nom);
		}
		#endregion
	}
}
