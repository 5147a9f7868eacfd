/*
 * Loads entremisebanque records with their bank account, its bank and that bank's country, using
 * one query that left-joins four tables. The column lists nest through the GetSqlFields of
 * InfosCompteBancaire and InfosBanque under the aliases er, c, b and p. CreateFromDataReader
 * passes the same row and the same InfosReaderAntiDoubleInstance down the chain, so accounts,
 * banks and countries repeated across records resolve to shared objects. CreateFromNos collects
 * the rows through SQLDirectReader's callback into the list held in ContextData, and CreateFromNo
 * returns the first result or null.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using TemplateObjet;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;
using RepCommon;
using RepGestionSQL;

namespace InfosReaders
{
	public class InfosRemiseEnBanque
	{

		#region Proprietes

		private string _NoEntRemiseBanque = "";
		public string NoEntRemiseBanque { get { return _NoEntRemiseBanque; } }

		/// <summary>
		/// Set when the object is built, so each Empty access carries the current time rather than
		/// a fixed date.
		/// </summary>
		private DateTime _Date = DateTime.Now;
		public DateTime Date { get { return _Date; } }

		private string _Libelle = "";
		public string Libelle { get { return _Libelle; } }

		private string _CodeRemise = "";
		public string CodeRemise { get { return _CodeRemise; } }

		private InfosCompteBancaire _CompteBancaire = InfosCompteBancaire.Empty;
		public InfosCompteBancaire CompteBancaire { get { return _CompteBancaire; } }

		public static InfosRemiseEnBanque Empty { get { return new InfosRemiseEnBanque(); } }
		#endregion
		#region Constructeurs
		private InfosRemiseEnBanque() { }
		#endregion
		#region SQL
		public static string GetSqlFields(string entremisebanque_alias, string compte_alias, string banque_alias, string banquepays_alias)
		{
			// For ("er", "c", "b", "p") the er_ columns come first, followed by the account's
			// nested c_, b_ and p_ columns.
			return string.Format(
				"{0}.no_entremisebanque AS {0}_no_entremisebanque, {0}.date AS {0}_date, {0}.code_remise AS {0}_code_remise," +
				" {0}.libelle AS {0}_libelle, {1}",
				entremisebanque_alias,
				InfosCompteBancaire.GetSqlFields(compte_alias, banque_alias, banquepays_alias)
			);
		}
		#endregion
		#region CreateFromNo
		public static InfosRemiseEnBanque CreateFromNo(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool, string No)
		{
			InfosRemiseEnBanque[] res = CreateFromNos(LoadingTraitment, SqlPool, No);
			if (res.Length < 1)
				return null;
			return res[0];
		}
		private static string _GetQuery(string Where)
		{
			// The chain of LEFT JOINs keeps a record whose account, bank or country is missing;
			// only the record's own no_entremisebanque is filtered.
			return "SELECT "
					+ GetSqlFields("er", "c", "b", "p")
					+ " FROM entremisebanque AS er "
					+ "LEFT JOIN comptebanque AS c ON (c.no_comptebanque = er.no_comptebanque) "
					+ "LEFT JOIN banque AS b ON (b.no_banque = c.no_banque) "
					+ "LEFT JOIN pays AS p ON (p.no_pays = b.no_pays)"
					+ " WHERE no_entremisebanque IN (" + Where + ")";
		}
		public static InfosRemiseEnBanque[] CreateFromNos(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool, params string[] Nos)
		{
			SQLDirectReader reader = new SQLDirectReader(SqlPool, _GetQuery(StringSQL.GenerationIN(Nos)));
			List<InfosRemiseEnBanque> list_reponses = new List<InfosRemiseEnBanque>();
			reader.ContextData = list_reponses;
			reader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(loadFromNo_DatasTraitment);
			reader.Execute(LoadingTraitment);
			return list_reponses.ToArray();
		}

		public static InfosRemiseEnBanque CreateFromNo(ProgressTraitment LoadingTraitment, DbConnection SqlConnection, string No)
		{
			InfosRemiseEnBanque[] res = CreateFromNos(LoadingTraitment, SqlConnection, No);
			if (res.Length < 1)
				return null;
			return res[0];
		}
		public static InfosRemiseEnBanque[] CreateFromNos(ProgressTraitment LoadingTraitment, DbConnection SqlConnection, params string[] Nos)
		{
			SQLDirectReader reader = new SQLDirectReader(SqlConnection, _GetQuery(StringSQL.GenerationIN(Nos)));
			List<InfosRemiseEnBanque> list_reponses = new List<InfosRemiseEnBanque>();
			reader.ContextData = list_reponses;
			reader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(loadFromNo_DatasTraitment);
			reader.Execute(LoadingTraitment);
			return list_reponses.ToArray();
		}
		private static void loadFromNo_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
		{
			List<InfosRemiseEnBanque> list_reponses = (List<InfosRemiseEnBanque>)Reader.ContextData;
			// A single deduplicator covers the whole result set, so records sharing an account
			// share one InfosCompteBancaire.
			InfosReaderAntiDoubleInstance antiDoubleInstances = new InfosReaderAntiDoubleInstance();
			while (SqlDataResult.DataReader.Read())
			{
				Reader.CancelCheck();
				list_reponses.Add(CreateFromDataReader("er", "c", "b", "p", SqlDataResult.DataReader, antiDoubleInstances));
			}
		}

		public static InfosRemiseEnBanque CreateFromDataReader(string entremisebanque_alias, string compte_alias, string banque_alias, string banquepays_alias, IDataReader DataReader, InfosReaderAntiDoubleInstance antiDoubleInstances)
		{
			InfosRemiseEnBanque entrem = new InfosRemiseEnBanque();
			entrem._NoEntRemiseBanque = DataReader.GetString(DataReader.GetOrdinal(entremisebanque_alias + "_no_entremisebanque"));
			// The date is read as text and converted by StringSQL.FromSQLDateTime, so the column
			// must come back as a string.
			entrem._Date = StringSQL.FromSQLDateTime(DataReader.GetString(DataReader.GetOrdinal(entremisebanque_alias + "_date")));
			entrem._CodeRemise = DataReader.GetString(DataReader.GetOrdinal(entremisebanque_alias + "_code_remise"));
			entrem._Libelle = DataReader.GetString(DataReader.GetOrdinal(entremisebanque_alias + "_libelle"));
			// The left joins give null columns when the account is missing; the slip then gets an
			// empty account.
			entrem._CompteBancaire = InfosCompteBancaire.CreateFromDataReader(compte_alias, banque_alias, banquepays_alias, DataReader, antiDoubleInstances);
			// Dedups by NoCompteBancaire; the account's own reader has already shared its bank and
			// country.
			if (antiDoubleInstances != null)
				entrem._CompteBancaire = antiDoubleInstances.MakeUnique(entrem._CompteBancaire);
			return entrem;
		}
		#endregion
		#region Affichage
		public override string ToString()
		{
			// Display text is the code_remise value passed through FormatString.Style.
			return FormatString.Style(_CodeRemise);
		}

		public string ToString(IParamsValues UserParams)
		{
			return FormatString.Style(_CodeRemise);
		}
		#endregion
	}
}
