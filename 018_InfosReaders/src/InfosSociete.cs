/*
 * Loads companies from the societe table, each together with its country, into InfosSociete
 * objects whose fields are set only by CreateFromDataReader, apart from the public _Pays field.
 * _GetQuery joins societe to pays with a LEFT JOIN, and GetSqlFields adds the country columns from
 * InfosPays.GetSqlFields to the company columns. Each CreateFromNos overload hands a list to a
 * SQLDirectReader through ContextData and lets loadFromNo_DatasTraitment fill it. That handler
 * shares one InfosReaderAntiDoubleInstance across all rows of the result, and each row's country
 * is passed through its MakeUnique. The CreateFromNo overloads return the first company found, or
 * null.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

using RepCommon;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace InfosReaders
{
	/// <summary>
	/// Classe d'infosreaders pour la classe société
	/// </summary>
	public class InfosSociete
	{
		private string _NoSociete = "";
		private string _Libelle = "";
		private string _Adresse1 = "";
		private string _Adresse2 = "";
		private string _Adresse3 = "";
		private string _CP = "";
		private string _Ville = "";
		private string _Tel = "";
		private string _Fax = "";
		private string _EMail = "";
		private string _Website = "";
		private string _SIRET = "";
		private string _OrdreCheque = "";
		/// <summary>
		/// It defaults to the clock time at construction, so Empty carries the moment it was built;
		/// loaded rows overwrite it with the stored date.
		/// </summary>
		private System.DateTime _DateExercice = System.DateTime.Now;
		/// <summary>
		/// This is the only public field, so code outside the class can replace the country after
		/// loading; the Pays property returns whatever is stored here.
		/// </summary>
		public InfosPays _Pays = InfosPays.Empty;

		public string NoSociete
		{
			get
			{
				return _NoSociete;
			}
		}

		/// <summary>
		/// A new company with empty strings and InfosPays.Empty is returned on each call.
		/// </summary>
		public static InfosSociete Empty
		{
			get
			{
				return new InfosSociete();
			}
		}

		/// <summary>
		/// Intitulé (nom) de la société
		/// </summary>
		public string Libelle
		{
			get
			{
				return _Libelle;
			}
		}

		public string Adresse1
		{
			get
			{
				return _Adresse1;
			}
		}

		public string Adresse2
		{
			get
			{
				return _Adresse2;
			}
		}

		public string Adresse3
		{
		   get
			{
				return _Adresse3;
			}
		}

		public string CodePostal
		{
		   get
			{
				return _CP;
			}
		}

		public string Ville
		{
		   get
			{
				return _Ville;
			}
		}

		public InfosPays Pays
		{
			get
			{
				return _Pays;
			}
		}

		public string Telephone
		{
		   get
			{
				return _Tel;
			}
		}

		public string Fax
		{
		   get
			{
				return _Fax;
			}
		}

		public string Email
		{
		   get
			{
				return _EMail;
			}
		}

		public string Website
		{
		   get
			{
				return _Website;
			}
		}

		/// <summary>
		/// Date de l'exercice comptable courant
		/// </summary>
		public System.DateTime DateExercice
		{
			get
			{
				return _DateExercice;
			}
		}

		/// <summary>
		/// Libelle à affecter sur le chèque pour ordre
		/// </summary>
		public string OrdreCheque
		{
			get
			{
				return _OrdreCheque;
			}
		}

		public string SIRET
		{
		   get
			{
				return _SIRET;
			}
		}

		/// <summary>
		/// Instancie une société vide
		/// </summary>
		private InfosSociete()
		{
		}

		/// <summary>
		/// The format string ends with ", " so the country fields from InfosPays.GetSqlFields
		/// follow in the same select list. date_exercice is selected through UPPER and read back as
		/// a string. For example, alias "soc" gives "soc.nom AS soc_nom".
		/// </summary>
		public static string GetSqlFields(string societe_alias, string pays_alias)
		{
			return string.Format("{0}.no_societe AS {0}_no_societe, {0}.nom AS {0}_nom, {0}.adresse1 AS {0}_adresse1, {0}.adresse2 AS {0}_adresse2, {0}.adresse3 AS {0}_adresse3, {0}.code_postal AS {0}_code_postal, {0}.ville AS {0}_ville, {0}.tel1 AS {0}_tel1, {0}.fax AS {0}_fax, {0}.mail1 AS {0}_mail1, {0}.web1 AS {0}_web1, {0}.siret AS {0}_siret, UPPER({0}.date_exercice) AS {0}_date_exercice, {0}.ordrecheque AS {0}_ordrecheque, {0}.no_pays AS {0}_no_pays, ", societe_alias) + InfosPays.GetSqlFields(pays_alias);
		}

		/// <summary>
		/// Retourne l'infos société chargée dont le code est passé
		/// </summary>
		/// <param name="LoadingTraitment"></param>
		/// <param name="SqlPool"></param>
		/// <param name="No"></param>
		/// <returns></returns>
		public static InfosSociete CreateFromNo(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool, string No)
		{
			// If several rows come back, only the first is returned.
			InfosSociete[] infosSocietes = CreateFromNos(LoadingTraitment, SqlPool, No);

			if (infosSocietes.Length < 1)
				return null;

			return infosSocietes[0];
		}

		/// <summary>
		/// Retourne la requete pour charger les sociétés depuis leur code
		/// </summary>
		/// <param name="Where"></param>
		/// <returns></returns>
		private static string _GetQuery(string Where)
		{
			// Unlike the currency query, this one always places Where inside IN (...) and has no
			// unfiltered form. The LEFT JOIN keeps companies whose no_pays has no matching pays
			// row.
			return "SELECT " + GetSqlFields("soc", "p") + " FROM societe AS soc LEFT JOIN pays AS p ON (p.no_pays = soc.no_pays) WHERE no_societe IN (" + Where + ")";
		}

		/// <summary>
		/// Retourne les infos sociétés dont les codes sont passés
		/// </summary>
		/// <param name="LoadingTraitment"></param>
		/// <param name="SqlPool"></param>
		/// <param name="Nos"></param>
		/// <returns></returns>
		public static InfosSociete[] CreateFromNos(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool, params string[] Nos)
		{
			// StringSQL.GenerationIN builds the IN list from the codes.
			SQLDirectReader loadFromNo = new SQLDirectReader(SqlPool, _GetQuery(StringSQL.GenerationIN(Nos)));

			List<InfosSociete> infosSocietes = new List<InfosSociete>();
			loadFromNo.ContextData = infosSocietes;
			// The handler is attached to a reader created in this call, so only this load's rows
			// go into this list.
			loadFromNo.DatasTraitment += loadFromNo_DatasTraitment;
			loadFromNo.Execute(LoadingTraitment);

			return infosSocietes.ToArray();
		}

		/// <summary>
		/// Retourne l'infos société chargée dont le code est passé
		/// </summary>
		/// <param name="LoadingTraitment"></param>
		/// <param name="SqlConnection"></param>
		/// <param name="No"></param>
		/// <returns></returns>
		public static InfosSociete CreateFromNo(ProgressTraitment LoadingTraitment, DbConnection SqlConnection, string No)
		{
			InfosSociete[] infosSocietes = CreateFromNos(LoadingTraitment, SqlConnection, No);

			if (infosSocietes.Length < 1)
				return null;

			return infosSocietes[0];
		}

		/// <summary>
		/// Retourne les infos sociétés dont les codes sont passés
		/// </summary>
		/// <param name="LoadingTraitment"></param>
		/// <param name="SqlConnection"></param>
		/// <param name="Nos"></param>
		/// <returns></returns>
		public static InfosSociete[] CreateFromNos(ProgressTraitment LoadingTraitment, DbConnection SqlConnection, params string[] Nos)
		{
			// Same flow as the pool overload, but the reader is built on the given connection.
			SQLDirectReader loadFromNo = new SQLDirectReader(SqlConnection, _GetQuery(StringSQL.GenerationIN(Nos)));

			List<InfosSociete> infosSocietes = new List<InfosSociete>();
			loadFromNo.ContextData = infosSocietes;
			loadFromNo.DatasTraitment += loadFromNo_DatasTraitment;
			loadFromNo.Execute(LoadingTraitment);

			return infosSocietes.ToArray();
		}

		private static void loadFromNo_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
		{
			// A list of another type in ContextData would make this cast throw.
			List<InfosSociete> infosSocietes = (List<InfosSociete>)Reader.ContextData;
			// Created once per result set, so rows that share a country can be given the same
			// InfosPays instance through MakeUnique.
			InfosReaderAntiDoubleInstance antiDoubleInstance = new InfosReaderAntiDoubleInstance();

			while (SqlDataResult.DataReader.Read())
			{
				// CancelCheck runs once per row, before that row is converted.
				Reader.CancelCheck();
				// The aliases "soc" and "p" must match the ones _GetQuery passes to GetSqlFields.
				infosSocietes.Add(CreateFromDataReader("soc", "p", SqlDataResult.DataReader, antiDoubleInstance));
			}
		}

		/// <summary>
		/// Créé une InfosSociete depuis un IDataReader déjà intialisé
		/// </summary>
		/// <param name="societe_alias"></param>
		/// <param name="pays_alias"></param>
		/// <param name="DataReader"></param>
		/// <param name="antiDoubleInstance"></param>
		/// <returns></returns>
		public static InfosSociete CreateFromDataReader(string societe_alias, string pays_alias, IDataReader DataReader, InfosReaderAntiDoubleInstance antiDoubleInstance)
		{
			InfosSociete societe = new InfosSociete();

			societe._NoSociete = DataReader.GetString(DataReader.GetOrdinal(societe_alias + "_no_societe"));
			// When the key reads as null, Empty is returned and none of the remaining columns are
			// read.
			if (societe._NoSociete == null)
				return Empty;

			societe._Libelle = DataReader.GetString(DataReader.GetOrdinal(societe_alias + "_nom"));
			societe._Adresse1 = DataReader.GetString(DataReader.GetOrdinal(societe_alias + "_adresse1"));
			societe._Adresse2 = DataReader.GetString(DataReader.GetOrdinal(societe_alias + "_adresse2"));
			societe._Adresse3 = DataReader.GetString(DataReader.GetOrdinal(societe_alias + "_adresse3"));
			societe._CP = DataReader.GetString(DataReader.GetOrdinal(societe_alias + "_code_postal"));
			societe._Fax = DataReader.GetString(DataReader.GetOrdinal(societe_alias + "_fax"));
			societe._Tel = DataReader.GetString(DataReader.GetOrdinal(societe_alias + "_tel1"));
			societe._Ville = DataReader.GetString(DataReader.GetOrdinal(societe_alias + "_ville"));
			societe._EMail = DataReader.GetString(DataReader.GetOrdinal(societe_alias + "_mail1"));
			societe._Website = DataReader.GetString(DataReader.GetOrdinal(societe_alias + "_web1"));
			societe._SIRET = DataReader.GetString(DataReader.GetOrdinal(societe_alias + "_siret"));
			societe._OrdreCheque = DataReader.GetString(DataReader.GetOrdinal(societe_alias + "_ordrecheque"));
			// The date column was selected as text, so it is converted back with
			// StringSQL.FromSQLDateTime.
			societe._DateExercice = StringSQL.FromSQLDateTime(DataReader.GetString(DataReader.GetOrdinal(societe_alias + "_date_exercice")));

			// The country is read from the same row, using the columns that GetSqlFields added
			// under pays_alias.
			societe._Pays = InfosPays.CreateFromDataReader(pays_alias, DataReader);
			// With a null antiDoubleInstance, each company keeps its own separately built country
			// object.
			if (antiDoubleInstance != null)
				societe._Pays = antiDoubleInstance.MakeUnique(societe._Pays);

			return societe;
		}
	}
}
