/*
 * Loads currencies from the monnaies table into InfosMonnaie objects whose fields are set only by
 * CreateFromDataReader, so an instance does not change after loading. Each loader builds a query
 * with _GetQuery, which selects the columns named by GetSqlFields under the alias "m". It hands an
 * empty list to a SQLDirectReader as ContextData, subscribes loadFromNo_DatasTraitment and calls
 * Execute. That handler turns each row into an InfosMonnaie through CreateFromDataReader("m",
 * ...). The single-code CreateFromNo overloads call the matching CreateFromNos and return its
 * first element, or null when no row came back.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

using RepCommon;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using System.Linq;

namespace InfosReaders
{
	public class InfosMonnaie
	{
		/// <summary>
		/// Filled from the flag column with GetInt32; it stays 0 for instances built by Empty.
		/// </summary>
		private int _Flag = 0;

		public string NoMonnaie
		{
			get
			{
				return _NoMonnaie;
			}
		}

		public string Nom
		{
			get
			{
				return _Libelle;
			}
		}

		public string Symbole
		{
			get
			{
				return _Symbole;
			}
		}

		/// <summary>
		/// The numeric code comes from the code_int column and the alphabetic one below from
		/// code_int_a, both kept as strings.
		/// </summary>
		public string CodeISO4217Num
		{
			get
			{
				return _CodeIntN;
			}
		}

		public string CodeISO4217Alpha
		{
			get
			{
				return _CodeIntA;
			}
		}

        public int Flag
        {
            get
            {
                return _Flag;
            }
        }

        /// <summary>
        /// A new object is built on each call, with every string "" and Flag 0. InfosMonnaie does
        /// not override Equals, so two Empty results are not equal under List.Contains or ==.
        /// </summary>
        public static InfosMonnaie Empty
        {
            get
            {
                return new InfosMonnaie();
            }
        }

        private string _NoMonnaie = "";
        private string _Libelle = "";
        private string _Symbole = "";
        private string _CodeIntN = "";
        private string _CodeIntA = "";

        /// <summary>
        /// Being private, this constructor leaves Empty and CreateFromDataReader as the only ways
        /// to get an instance.
        /// </summary>
        private InfosMonnaie()
        {
        }

        /// <summary>
        /// Each column is renamed alias_column; for example, alias "m" gives "m.nom AS m_nom".
        /// CreateFromDataReader looks columns up by these same names, so both must receive the same
        /// alias. The trailing space lets " FROM" be appended directly.
        /// </summary>
        public static string GetSqlFields(string monnaie_alias)
        {
            return string.Format("{0}.no_monnaies AS {0}_no_monnaies, {0}.nom AS {0}_nom, {0}.symbole AS {0}_symbole, {0}.flag AS {0}_flag, {0}.code_int AS {0}_code_int, {0}.code_int_a AS {0}_code_int_a ", monnaie_alias);
        }

        /// <summary>
        /// Retourne l'infos monnaie chargée dont le code est passé
        /// </summary>
        /// <param name="LoadingTraitment"></param>
        /// <param name="SqlPool"></param>
        /// <param name="No"></param>
        /// <returns></returns>
        public static InfosMonnaie CreateFromNo(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool, string No)
        {
            // If several rows match the code, the first one the reader returned is kept.
            InfosMonnaie[] infosMonnaies = CreateFromNos(LoadingTraitment, SqlPool, No);

            if (infosMonnaies.Length < 1)
                return null;

            return infosMonnaies[0];
        }

        /// <summary>
        /// Retourne la requete pour charger les monnaies depuis le code
        /// </summary>
        /// <param name="Where"></param>
        /// <returns></returns>
        private static string _GetQuery(string Where)
        {
            // An empty Where drops the IN clause and loads every currency; CreateFromBase relies
            // on this.
            if (Where != "")
                return "SELECT " + InfosMonnaie.GetSqlFields("m") + " FROM monnaies AS m WHERE no_monnaies IN (" + Where + ")";
            else
                return "SELECT " + InfosMonnaie.GetSqlFields("m") + " FROM monnaies AS m";
        }

        /// <summary>
        /// Retourne toutes les monnaies de la base de données
        /// </summary>
        /// <param name="LoadingTraitment"></param>
        /// <param name="SqlPool"></param>
        /// <returns></returns>
        public static InfosMonnaie[] CreateFromBase(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool)
        {
            SQLDirectReader loadFromNo = new SQLDirectReader(SqlPool, _GetQuery(""));

            List<InfosMonnaie> infosMonnaies = new List<InfosMonnaie>();
            // The static handler recovers this list by casting ContextData, so only a
            // List<InfosMonnaie> may be put here.
            loadFromNo.ContextData = infosMonnaies;
            // Subscribing on a reader created inside this call keeps rows from other loads out of
            // this list.
            loadFromNo.DatasTraitment += loadFromNo_DatasTraitment;
            loadFromNo.Execute(LoadingTraitment);

            return infosMonnaies.ToArray();


        }

        /// <summary>
        /// Retourne les infos monnaies dont les codes sont passés
        /// </summary>
        /// <param name="LoadingTraitment"></param>
        /// <param name="SqlPool"></param>
        /// <param name="Nos"></param>
        /// <returns></returns>
        public static InfosMonnaie[] CreateFromNos(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool, params string[] Nos)
        {
            // The codes are turned by StringSQL.GenerationIN into the text that _GetQuery places
            // inside IN (...).
            SQLDirectReader loadFromNo = new SQLDirectReader(SqlPool, _GetQuery(StringSQL.GenerationIN(Nos)));

            List<InfosMonnaie> infosMonnaies = new List<InfosMonnaie>();
            loadFromNo.ContextData = infosMonnaies;
            loadFromNo.DatasTraitment += loadFromNo_DatasTraitment;
            loadFromNo.Execute(LoadingTraitment);

            return infosMonnaies.ToArray();
        }

        /// <summary>
        /// Retourne les infos monnaie chargée dont le code est passé
        /// </summary>
        /// <param name="LoadingTraitment"></param>
        /// <param name="SqlConnection"></param>
        /// <param name="No"></param>
        /// <returns></returns>
        public static InfosMonnaie CreateFromNo(ProgressTraitment LoadingTraitment, DbConnection SqlConnection, string No)
        {
            InfosMonnaie[] infosMonnaies = CreateFromNos(LoadingTraitment, SqlConnection, No);

            if (infosMonnaies.Length < 1)
                return null;

            return infosMonnaies[0];
        }

        /// <summary>
        /// Retourne les infos monnaies dont les codes sont passés
        /// </summary>
        /// <param name="LoadingTraitment"></param>
        /// <param name="SqlConnection"></param>
        /// <param name="Nos"></param>
        /// <returns></returns>
        public static InfosMonnaie[] CreateFromNos(ProgressTraitment LoadingTraitment, DbConnection SqlConnection, params string[] Nos)
        {
            // Same flow as the pool overload, but the reader is built on the given connection.
            SQLDirectReader loadFromNo = new SQLDirectReader(SqlConnection, _GetQuery(StringSQL.GenerationIN(Nos)));

            List<InfosMonnaie> infosMonnaies = new List<InfosMonnaie>();
            loadFromNo.ContextData = infosMonnaies;
            loadFromNo.DatasTraitment += loadFromNo_DatasTraitment;
            loadFromNo.Execute(LoadingTraitment);

            return infosMonnaies.ToArray();
        }

        private static void loadFromNo_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            List<InfosMonnaie> infosMonnaies = (List<InfosMonnaie>)Reader.ContextData;

            while (SqlDataResult.DataReader.Read())
            {
                // CancelCheck is called once per row, before that row is converted.
                Reader.CancelCheck();
                // The alias "m" must match the one _GetQuery passes to GetSqlFields, or the
                // GetOrdinal lookups will not find the columns.
                InfosMonnaie newMonnaie = CreateFromDataReader("m", SqlDataResult.DataReader);
				infosMonnaies.Add(newMonnaie);
            }
        }

        /// <summary>
        /// Créé une InfosMonnaie depuis un IDataReader déjà intialisé
        /// </summary>
        /// <param name="monnaie_alias"></param>
        /// <param name="DataReader"></param>
        /// <returns></returns>
        public static InfosMonnaie CreateFromDataReader(string monnaie_alias, IDataReader DataReader)
        {
            InfosMonnaie monnaie = new InfosMonnaie();

            monnaie._NoMonnaie = DataReader.GetString(DataReader.GetOrdinal(monnaie_alias + "_no_monnaies"));

            monnaie._Libelle = DataReader.GetString(DataReader.GetOrdinal(monnaie_alias + "_nom"));
            monnaie._Symbole = DataReader.GetString(DataReader.GetOrdinal(monnaie_alias + "_symbole"));
            // Unlike the other columns, flag is read as an integer.
            monnaie._Flag = DataReader.GetInt32(DataReader.GetOrdinal(monnaie_alias + "_flag"));

            monnaie._CodeIntN = DataReader.GetString(DataReader.GetOrdinal(monnaie_alias + "_code_int"));
            monnaie._CodeIntA = DataReader.GetString(DataReader.GetOrdinal(monnaie_alias + "_code_int_a"));


            return monnaie;
        }

        public override string ToString()
        {
            // Only the label is shown, passed through FormatString.Style.
            return TemplateObjet.API.FormatString.Style(_Libelle);
        }

        
		/// <summary>
		/// UserParams is not used; the output is the same as ToString().
		/// </summary>
		public string ToString(IParamsValues UserParams)
		{
			return TemplateObjet.API.FormatString.Style(_Libelle);
		}
	}
}
