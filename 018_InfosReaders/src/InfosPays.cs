using System.Data;

namespace InfosReaders
{
	/// <summary>
	/// Country row from the pays table, read as part of the row of another object.
	/// </summary>
	public class InfosPays
	{
		private string _NoPays = "";
		private string _Nom = "";

		public string NoPays
		{
			get
			{
				return _NoPays;
			}
		}

		public string Nom
		{
			get
			{
				return _Nom;
			}
		}

		/// <summary>
		/// A new instance on each call, so Empty values never compare equal by reference.
		/// </summary>
		public static InfosPays Empty
		{
			get
			{
				return new InfosPays();
			}
		}

		private InfosPays()
		{
		}

		/// <summary>
		/// No trailing comma, so these fields come last in a select list; names must match
		/// CreateFromDataReader.
		/// </summary>
		public static string GetSqlFields(string pays_alias)
		{
			return string.Format("{0}.no_pays AS {0}_no_pays, {0}.pays AS {0}_pays ", pays_alias);
		}

		/// <summary>
		/// Créé une InfosPays depuis un IDataReader déjà intialisé; a row without a country (left
		/// join) gives Empty.
		/// </summary>
		public static InfosPays CreateFromDataReader(string pays_alias, IDataReader DataReader)
		{
			InfosPays pays = new InfosPays();
			pays._NoPays = DataReader.GetString(DataReader.GetOrdinal(pays_alias + "_no_pays"));
			if (pays._NoPays == null)
				return Empty;
			pays._Nom = DataReader.GetString(DataReader.GetOrdinal(pays_alias + "_pays"));
			return pays;
		}
	}
}
