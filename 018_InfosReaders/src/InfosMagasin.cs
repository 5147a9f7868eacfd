using System.Collections.Generic;

namespace InfosReaders
{
	public partial class InfosVendeur : IInfosReader
	{
		/// <summary>
		/// Defaults give a seller built by the constructor alone code 0, no quarantine and no shop.
		/// </summary>
		private int _CodeVendeur = 0;
		private bool _EnQuarantaine = false;
		private InfosMagasin _Magasin = null;

		public string NoVendeur
		{
			get
			{
				return _NoVendeur;
			}
		}

		public InfosMagasin Magasin
		{
			get
			{
				return _Magasin;
			}
		}

		public InfosPays Pays
		{
			get
			{
				return _Pays;
			}
		}

		public int CodeVendeur
		{
			get
			{
				return _CodeVendeur;
			}
		}

		public string CodeEANVendeur
		{
			get
			{
				return _CodeEAN;
			}
		}

		/// <summary>
		/// A new instance is built on each call, so two Empty sellers are distinct objects; use
		/// IsSameEntity to compare sellers.
		/// </summary>
		public static InfosVendeur Empty
		{
			get
			{
				return new InfosVendeur();
			}
		}

		public string Nom
		{
			get
			{
				return _Nom;
			}
		}

		public string Prenom
		{
			get
			{
				return _Prenom;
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

		public string Telephone
		{
		   get
			{
				return _Tel1;
			}
		}

		public string Fax
		{
		   get
			{
				return _Tel2;
			}
		}

		public string Email
		{
		   get
			{
				return _EMail;
			}
		}

		public string Informations
		{
		   get
			{
				return _Info;
			}
		}

		public bool EnQuarantaine
		{
			get
			{
				return _EnQuarantaine;
			}
		}

		/// <summary>
		/// String fields start as "" so a seller not loaded from the database exposes empty strings
		/// rather than null.
		/// </summary>
		private string _NoVendeur = "";
		private string _Nom = "";
		private string _Prenom = "";
		private string _Adresse1 = "";
		private string _Adresse2 = "";
		private string _Adresse3 = "";
		private string _CP = "";
		private string _Ville = "";
		private string _Tel1 = "";
		private string _Tel2 = "";
		private string _Info = "";
		private string _EMail = "";
		private string _CodeEAN = "";
		/// <summary>
		/// Pays starts as InfosPays.Empty so Pays is never null on a seller built by the
		/// constructor alone.
		/// </summary>
		private InfosPays _Pays = InfosPays.Empty;

		public InfosVendeur()
		{
		}
	}

	/// <summary>
	/// Collection of shops keyed by NoMagasin, which is the key base lookups such as GetByNo use.
	/// </summary>
	public class InfosMagasins : InfosReaderCollection<InfosMagasin>
	{
		/// <summary>
		/// Retourne des infosmagasins vide
		/// </summary>
		public static InfosMagasins Empty
		{
			get
			{
				// The cast selects the constructor taking a sequence; a new empty collection is
				// built on each call.
				return new InfosMagasins((InfosMagasin[])null);
			}
		}

		/// <summary>
		/// Constructeur
		/// </summary>
		/// <param name="magasins"></param>
		internal InfosMagasins(IEnumerable<InfosMagasin> magasins)
			: base(magasins)
		{
		}

		/// <summary>
		/// Return the key nocode for the InfosMagasin
		/// </summary>
		/// <param name="Reader"></param>
		/// <returns></returns>
		protected override string ReturnNoForReader(InfosMagasin Reader)
		{
			// This key must stay NoMagasin: sellers resolve their shop through GetByNo with the
			// no_magasin column.
			return Reader.NoMagasin;
		}

		/// <summary>
		/// Return all the infosMagasins for a profil, without the magasins wich ar not visible
		/// </summary>
		public static InfosMagasins CreateFromProfilVisibleOnly(InfosMagasins fullMagList)
		{
			// Keeps only shops with IsVisibleByLoadingUser, in the order of fullMagList.
			return new InfosMagasins(fullMagList.GetMagasinsVisibleForLoadingProfil());
		}

		/// <summary>
		/// Return all the infosMagasins for a profil, without the magasins wich ar not visible
		/// </summary>
		public static InfosMagasins CreateFromProfilEmetteurOnly(InfosMagasins fullMagList)
		{
			// Keeps only shops with IsVisibleByTraD, in the order of fullMagList; an empty source
			// gives an empty collection.
			List<InfosMagasin> listeMags = new List<InfosMagasin>();

			foreach (InfosMagasin currentMag in fullMagList)
			{
				if (currentMag.IsVisibleByTraD)
					listeMags.Add(currentMag);
			}

			return new InfosMagasins(listeMags.ToArray());
		}

		/// <summary>
		/// Return all the infosMagasins for a profil, without the magasins wich ar not visible
		/// </summary>
		public static InfosMagasins CreateFromProfilRecepteurOnly(InfosMagasins fullMagList)
		{
			// Keeps only shops with IsVisibleByTraC, in the order of fullMagList; an empty source
			// gives an empty collection.
			List<InfosMagasin> listeMags = new List<InfosMagasin>();

			foreach (InfosMagasin currentMag in fullMagList)
			{
				if (currentMag.IsVisibleByTraC)
					listeMags.Add(currentMag);
			}

			return new InfosMagasins(listeMags.ToArray());
		}

		/// <summary>
		/// Crée les infos magasins depuis une liste de magasins déjà créés
		/// </summary>
		public static InfosMagasins CreateFrom(List<InfosMagasin> magasins)
		{
			return new InfosMagasins(magasins.ToArray());
		}

		/// <summary>
		/// Retourne les infos magasin pour le magasin dont le code avec celui passé en paramètre
		/// </summary>
		/// <param name="Code"></param>
		/// <returns></returns>
		public InfosMagasin GetByCodeMagasin(int Code)
		{
			// Linear scan; if several shops share the code the first one wins, and null is
			// returned when none matches.
			foreach (InfosMagasin currentMagasin in this)
			{
				if (currentMagasin.CodeMagasin == Code)
					return currentMagasin;
			}

			return null;
		}

		/// <summary>
		/// Retourne les magasins visibles pour le profil chargée
		/// </summary>
		/// <returns></returns>
		public InfosMagasin[] GetMagasinsVisibleForLoadingProfil()
		{
			List<InfosMagasin> listMags = new List<InfosMagasin>();

			foreach (InfosMagasin currentMag in this)
			{
				if (currentMag.IsVisibleByLoadingUser)
					listMags.Add(currentMag);
			}

			return listMags.ToArray();
		}

		/// <summary>
		/// Retourne les infosMAgasins des dépots
		/// </summary>
		/// <returns></returns>
		public InfosMagasin[] GetDepots()
		{
			List<InfosMagasin> depots = new List<InfosMagasin>();
			foreach (InfosMagasin curMag in this)
			{
				if (curMag.IsDepot)
					depots.Add(curMag);
			}

			return depots.ToArray();
		}

		/// <summary>
		/// Retourne l'ensemble des pays des magasins de la liste
		/// </summary>
		/// <returns></returns>
		public InfosPays[] GetPays()
		{
			// One entry per NoPays; the InfosPays of the first shop seen for a country is the one
			// kept.
			Dictionary<string, InfosPays> lastPaysMag = new Dictionary<string, InfosPays>();

			foreach (InfosMagasin currentMag in this)
			{
				if (!lastPaysMag.ContainsKey(currentMag.Pays.NoPays))
					lastPaysMag.Add(currentMag.Pays.NoPays, currentMag.Pays);
			}

			// The result order follows the dictionary's values, not the order of the shops.
			InfosPays[] pays = new InfosPays[lastPaysMag.Count];
			lastPaysMag.Values.CopyTo(pays, 0);
			return pays;
		}

		/// <summary>
		/// Retourne la liste des magasins après filtage
		/// </summary>
		/// <param name="magasins"></param>
		/// <param name="filters"></param>
		/// <returns></returns>
		private static IEnumerable<InfosMagasin> _FilterMags(IEnumerable<InfosMagasin> magasins, Filters.Extractor.Filters filters)
		{
			// A null filter set means no filtering: the same sequence comes back, not a copy.
			if (filters == null)
				return magasins;

			List<InfosMagasin> currentMagasins= new List<InfosMagasin>();

			foreach (InfosMagasin currentMag in magasins)
			{
				// A shop is kept only if none of the six dimensions filters it out; Magasin,
				// MagasinCli and MagasinAcahtCompte all test the shop number.
				if (!filters.IsFiltered("Magasin", currentMag.NoMagasin)
					&& !filters.IsFiltered("MagasinCli", currentMag.NoMagasin)
					&& !filters.IsFiltered("Societe", currentMag.Societe.NoSociete)
					&& !filters.IsFiltered("Pays", currentMag.Pays.NoPays)
					&& !filters.IsFiltered("Monnaie", currentMag.Monnaie.NoMonnaie)
					&& !filters.IsFiltered("MagasinAcahtCompte", currentMag.NoMagasin))
					currentMagasins.Add(currentMag);
			}

			return currentMagasins;
		}

		/// <summary>
		/// Retourne toutes les monnaies des magasins passés en paramètre
		/// </summary>
		/// <param name="filterComponent"></param>
		public InfosMonnaie[] GetSelectedMonnaies(Filters.FilterComponent filterComponent)
		{
			// Forced session filters apply first, then the RAW filter; a shop must pass both to
			// count.
			IEnumerable<InfosMagasin> magasins = _FilterMags(_FilterMags(this, filterComponent.CurrentSessionForcedFilters), filterComponent.RAWFilter);

			List<InfosMonnaie> monnaies = new List<InfosMonnaie>();
			foreach (InfosMagasin curMagasin in magasins)
			{
				// InfosMonnaie does not override Equals, so Contains compares references; distinct
				// objects with the same NoMonnaie are each added.
				if (!monnaies.Contains(curMagasin.Monnaie))
					monnaies.Add(curMagasin.Monnaie);
			}

			return monnaies.ToArray();
		}

		/// <summary>
		/// Determine si un magasin ou pays appartient à plusieurs monnaies
		/// </summary>
		/// <param name="filterComponent"></param>
		/// <returns></returns>
		public bool IsMultiMonnaie(Filters.FilterComponent filterComponent)
		{
			IEnumerable<InfosMagasin> magasins = _FilterMags(_FilterMags(this, filterComponent.CurrentSessionForcedFilters), filterComponent.RAWFilter);

			// The first non-quarantined shop's currency becomes the reference.
			string lastMonnaie = "";
			foreach (InfosMagasin magasin in magasins)
			{
                if (lastMonnaie == "" && !magasin.EnQuarantaine)
                {
                    lastMonnaie = magasin.Monnaie.NoMonnaie;
                }
                // Only non-quarantined shops can raise a mismatch. Example: EUR, USD (quarantine),
                // EUR gives false; EUR, USD gives true.
                if (magasin.Monnaie.NoMonnaie != lastMonnaie && !magasin.EnQuarantaine)
                    return true;
            }

			// Child filter components are checked recursively; any one of them being
			// multi-currency makes the whole true.
			foreach (Filters.FilterComponent currentFC in filterComponent.GetFilterComponentsList())
			{
				if (IsMultiMonnaie(currentFC))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Retourn si l'utilisateur peut avoir des traitement multimonnaies
		/// </summary>
		public bool CanMultiMonnaies(Filters.FilterComponent filterComponent)
		{
			return filterComponent.CanMultiMonnaies();
		}

		/// <summary>
		/// Restreint le filtre aux éléments de la monnaie passée en paramètre
		/// </summary>
		/// <param name="filterComponent"></param>
		public void RestrictToMoney(Filters.FilterComponent filterComponent, InfosMonnaie monnaie)
		{
			// Only the first dimension present is changed, in this priority: Monnaie, Magasin,
			// MagasinCli, Societe, Pays.
			if (filterComponent.Contains("Monnaie"))
			{
				// The whole currency selection is replaced by the single currency given.
				filterComponent.ExcludeAll("Monnaie");
				filterComponent.Include("Monnaie", monnaie.NoMonnaie);
			}
			else if (filterComponent.Contains("Magasin"))
			{
				foreach (InfosMagasin magasin in this)
				{
					// Every shop of another currency is excluded, whether or not it was selected
					// before.
					if (magasin.Monnaie.NoMonnaie != monnaie.NoMonnaie)
						filterComponent.Exclude("Magasin", magasin.NoMagasin);
				}
			}
			else if (filterComponent.Contains("MagasinCli"))
			{
				foreach (InfosMagasin magasin in this)
				{
					if (magasin.Monnaie.NoMonnaie != monnaie.NoMonnaie)
						filterComponent.Exclude("MagasinCli", magasin.NoMagasin);
				}
			}
			else if (filterComponent.Contains("Societe"))
			{
				foreach (InfosMagasin magasin in this)
				{
					// A company owning shops in both currencies gets excluded, which also removes
					// its shops in the kept currency.
					if (magasin.Monnaie.NoMonnaie != monnaie.NoMonnaie)
						filterComponent.Exclude("Societe", magasin.Societe.NoSociete);
				}
			}
			else if (filterComponent.Contains("Pays"))
			{
				foreach (InfosMagasin magasin in this)
				{
					// As for companies, a country with shops in both currencies is excluded
					// entirely.
					if (magasin.Monnaie.NoMonnaie != monnaie.NoMonnaie)
						filterComponent.Exclude("Pays", magasin.Pays.NoPays);
				}
			}
		}
	}
}
