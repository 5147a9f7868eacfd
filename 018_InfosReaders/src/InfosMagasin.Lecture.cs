using System.Collections.Generic;
using System.Data;

using RepGestionSQL;
using TemplateObjet;

namespace InfosReaders
{
	/// <summary>
	/// Store row from the magasin table, with its company, country and currency. (The file
	/// InfosMagasin.cs of the first commit holds InfosMagasins and a piece of InfosVendeur.)
	/// </summary>
	public class InfosMagasin : IInfosReader
	{
		private string _NoMagasin = "";
		private int _CodeMagasin = 0;
		private string _Nom = "";
		private bool _EnQuarantaine = false;
		private bool _IsDepot = false;
		private bool _IsVisible = true;
		private InfosPays _Pays = InfosPays.Empty;
		private InfosSociete _Societe = InfosSociete.Empty;
		private InfosMonnaie _Monnaie = InfosMonnaie.Empty;

		public string NoMagasin { get { return _NoMagasin; } }

		public int CodeMagasin { get { return _CodeMagasin; } }

		public string Nom { get { return _Nom; } }

		public bool EnQuarantaine { get { return _EnQuarantaine; } }

		/// <summary>
		/// Le magasin porte un code de dépôt (column code_depot).
		/// </summary>
		public bool IsDepot { get { return _IsDepot; } }

		public InfosPays Pays { get { return _Pays; } }

		public InfosSociete Societe { get { return _Societe; } }

		public InfosMonnaie Monnaie { get { return _Monnaie; } }

		/// <summary>
		/// Visible for the profile that loaded the stores: its forced filters keep the store on
		/// the "Magasin" dimension. No shipped code restricts the sending (TraD) or receiving
		/// (TraC) store of a transfer otherwise, so the three answer alike.
		/// </summary>
		public bool IsVisibleByLoadingUser { get { return _IsVisible; } }

		public bool IsVisibleByTraD { get { return _IsVisible; } }

		public bool IsVisibleByTraC { get { return _IsVisible; } }

		public InfosMagasin()
		{
		}

		/// <summary>
		/// Retourne tous les magasins, par code magasin. A null filter, or one without forced
		/// filters, leaves every store visible.
		/// </summary>
		public static InfosMagasins CreateFromBase(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool, Filters.UserFilterComponent Filter)
		{
			SQLDirectReader reader = new SQLDirectReader(SqlPool,
				"SELECT m.no_magasin AS m_no_magasin, m.code_magasin AS m_code_magasin, m.nom AS m_nom, m.quarantaine AS m_quarantaine, m.code_depot AS m_code_depot, "
				+ InfosSociete.GetSqlFields("soc", "sp") + ", " + InfosPays.GetSqlFields("p") + ", " + InfosMonnaie.GetSqlFields("mo")
				+ " FROM magasin AS m LEFT JOIN societe AS soc ON (soc.no_societe = m.no_societe)"
				+ " LEFT JOIN pays AS sp ON (sp.no_pays = soc.no_pays)"
				+ " LEFT JOIN pays AS p ON (p.no_pays = m.no_pays)"
				+ " LEFT JOIN monnaies AS mo ON (mo.no_monnaies = m.no_monnaies)"
				+ " ORDER BY m.code_magasin");
			List<InfosMagasin> magasins = new List<InfosMagasin>();
			reader.ContextData = Filter?.CurrentSessionForcedFilters;
			reader.ContextReturnData = magasins;
			reader.DatasTraitment += loadFromBase_DatasTraitment;
			reader.Execute(LoadingTraitment);
			return new InfosMagasins(magasins);
		}

		private static void loadFromBase_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
		{
			Filters.Extractor.Filters forcedFilters = (Filters.Extractor.Filters)Reader.ContextData;
			List<InfosMagasin> magasins = (List<InfosMagasin>)Reader.ContextReturnData;
			// One anti-double instance per load, so stores sharing a company, country or
			// currency share one object.
			InfosReaderAntiDoubleInstance antiDoubleInstance = new InfosReaderAntiDoubleInstance();
			while (SqlDataResult.DataReader.Read())
			{
				Reader.CancelCheck();
				InfosMagasin magasin = CreateFromDataReader("m", "soc", "sp", "p", "mo", SqlDataResult.DataReader, antiDoubleInstance);
				magasin._IsVisible = forcedFilters == null || !forcedFilters.IsFiltered("Magasin", magasin._NoMagasin);
				magasins.Add(magasin);
			}
		}

		private static InfosMagasin CreateFromDataReader(string magasin_alias, string societe_alias, string societepays_alias, string pays_alias, string monnaie_alias, IDataReader DataReader, InfosReaderAntiDoubleInstance antiDoubleInstance)
		{
			InfosMagasin magasin = new InfosMagasin();
			magasin._NoMagasin = DataReader.GetString(DataReader.GetOrdinal(magasin_alias + "_no_magasin"));
			magasin._CodeMagasin = DataReader.GetInt32(DataReader.GetOrdinal(magasin_alias + "_code_magasin"));
			magasin._Nom = DataReader.GetString(DataReader.GetOrdinal(magasin_alias + "_nom"));
			magasin._EnQuarantaine = DataReader.GetBoolean(DataReader.GetOrdinal(magasin_alias + "_quarantaine"));
			magasin._IsDepot = !DataReader.IsDBNull(DataReader.GetOrdinal(magasin_alias + "_code_depot"));
			magasin._Societe = antiDoubleInstance.MakeUnique(InfosSociete.CreateFromDataReader(societe_alias, societepays_alias, DataReader, antiDoubleInstance));
			magasin._Pays = antiDoubleInstance.MakeUnique(InfosPays.CreateFromDataReader(pays_alias, DataReader));
			magasin._Monnaie = antiDoubleInstance.MakeUnique(InfosMonnaie.CreateFromDataReader(monnaie_alias, DataReader));
			return magasin;
		}
	}
}
