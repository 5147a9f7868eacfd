using System.Collections.Generic;
using System.ComponentModel;
using Filters.Extractor;
using TemplateObjet.ParamsControl;

namespace Filters
{
	/// <summary>
	/// Filtre d'une requête : the profile's forced filters (CurrentSessionForcedFilters, from
	/// UserParams.XmlFilter) and the filters of the user (RAWFilter, saved as XMLFilter), each a
	/// selection of numbers on a category such as "Magasin". FilterQuery gives the query; SQLFilter
	/// is then the condition, on the query's aliases, that keeps the rows both let pass. A
	/// Component, so that a form's designer can hold one.
	/// </summary>
	public abstract class FilterComponent : Component
	{
		private static ExtractCategory[] _BuiltinCategories;

		private readonly Dictionary<string, ExtractCategory> _Categories = new Dictionary<string, ExtractCategory>();
		private Extractor.Filters _RAWFilter = new Extractor.Filters();
		private QueryTables _Tables = new QueryTables("");

		/// <summary>
		/// Paramètres du profil, whose XmlFilter gives the forced filters
		/// </summary>
		public abstract IParamsValues UserParams { get; }

		/// <summary>
		/// Filtres imposés au profil, read from UserParams.XmlFilter on each call; empty when the
		/// profile has none.
		/// </summary>
		public Extractor.Filters CurrentSessionForcedFilters
		{
			get
			{
				return Extractor.Filters.FromXML(UserParams?.XmlFilter);
			}
		}

		/// <summary>
		/// Filtres de l'utilisateur, changed by Include, Exclude, IncludeAll and ExcludeAll
		/// </summary>
		public Extractor.Filters RAWFilter
		{
			get
			{
				return _RAWFilter;
			}
		}

		/// <summary>
		/// RAWFilter as XML (Filters.ToXML); setting it replaces every filter of the user.
		/// </summary>
		public string XMLFilter
		{
			get
			{
				return _RAWFilter.ToXML();
			}
			set
			{
				_RAWFilter = Extractor.Filters.FromXML(value);
			}
		}

		/// <summary>
		/// Exclude adds to SQLFilter the condition that ColonneQuarantaine is 0.
		/// </summary>
		public Extractor.Filters.QuarantineState IncludeQuarantineDatas { get; set; } = Extractor.Filters.QuarantineState.Include;

		/// <summary>
		/// Requête à filtrer, whole or from its FROM clause: its tables and aliases are what
		/// SQLFilter and ColonneQuarantaine are written on.
		/// </summary>
		public void FilterQuery(string Query)
		{
			_Tables = new QueryTables(Query);
		}

		/// <summary>
		/// Colonne quarantaine de la première table de la requête : "m.quarantaine" for
		/// "FROM magasin AS m ...".
		/// </summary>
		public string ColonneQuarantaine
		{
			get
			{
				return _Tables.Tables.Count == 0 ? "quarantaine" : _Tables.Tables[0].Value + ".quarantaine";
			}
		}

		/// <summary>
		/// Condition that keeps the rows of the query passed to FilterQuery that the forced filters
		/// and the user's filters both let pass, joined by AND: "vd.no_magasin IN ('16387')". ""
		/// when nothing is filtered. A filter whose category the component does not know, or whose
		/// tables the query does not hold, adds nothing.
		/// </summary>
		public string SQLFilter
		{
			get
			{
				List<string> conditions = new List<string>();
				foreach (Extractor.Filters filters in new[] { CurrentSessionForcedFilters, _RAWFilter })
				{
					foreach (KeyValuePair<string, Filter> entry in filters)
					{
						ExtractCategory category;
						if (!_Categories.TryGetValue(entry.Key, out category))
							continue;
						string condition = category.GetSQLFilter(_Tables, entry.Value);
						if (condition != null)
							conditions.Add(condition);
					}
				}
				if (IncludeQuarantineDatas == Extractor.Filters.QuarantineState.Exclude && _Tables.Tables.Count > 0)
					conditions.Add(ColonneQuarantaine + " = 0");
				return string.Join(" AND ", conditions);
			}
		}

		/// <summary>
		/// Filtre de l'utilisateur sur la catégorie, null when it has none
		/// </summary>
		public Filter GetRawFilter(string CategoryId)
		{
			Filter filter;
			return _RAWFilter.TryGetValue(CategoryId, out filter) ? filter : null;
		}

		/// <summary>
		/// L'utilisateur a un filtre sur la catégorie
		/// </summary>
		public bool Contains(string CategoryId)
		{
			return _RAWFilter.ContainsKey(CategoryId);
		}

		public void IncludeAll(string CategoryId)
		{
			_GetRawFilter(CategoryId, Filter.FilterMode.Exclude).IncludeAll();
		}

		public void ExcludeAll(string CategoryId)
		{
			_GetRawFilter(CategoryId, Filter.FilterMode.Include).ExcludeAll();
		}

		/// <summary>
		/// Fait passer le numéro ; on a category without a filter, it starts one that lets this
		/// number only.
		/// </summary>
		public void Include(string CategoryId, string No)
		{
			_GetRawFilter(CategoryId, Filter.FilterMode.Include).Include(No);
		}

		/// <summary>
		/// Fait passer le numéro, in the form that also names the category and the item for a
		/// filter editor (Mailing_4_13_2: Include("Client", "Client", "Client", no_membre)); the
		/// filters keep numbers only, so the names are not kept.
		/// </summary>
		public void Include(string CategoryId, string Categorie, string Libelle, string No)
		{
			Include(CategoryId, No);
		}

		/// <summary>
		/// Écarte le numéro ; on a category without a filter, it starts one that lets all the
		/// others.
		/// </summary>
		public void Exclude(string CategoryId, string No)
		{
			_GetRawFilter(CategoryId, Filter.FilterMode.Exclude).Exclude(No);
		}

		private Filter _GetRawFilter(string CategoryId, Filter.FilterMode NewMode)
		{
			Filter filter;
			if (!_RAWFilter.TryGetValue(CategoryId, out filter))
				_RAWFilter[CategoryId] = filter = CategoryId.StartsWith("Date.") ? new DateFilter(NewMode) : new Filter(NewMode);
			return filter;
		}

		/// <summary>
		/// Catégories que le composant sait appliquer en plus des siennes; one of the same Id
		/// replaces the former.
		/// </summary>
		public void AddPossibleExtraction(ExtractCategory[] Categories)
		{
			foreach (ExtractCategory category in Categories)
				_Categories[category.Id] = category;
		}

		/// <summary>
		/// Ajoute les catégories standard (see ReconstructBuildinCategories).
		/// </summary>
		public void AddBuiltinCategories()
		{
			if (_BuiltinCategories == null)
				ReconstructBuildinCategories(UserParams);
			AddPossibleExtraction(_BuiltinCategories);
		}

		/// <summary>
		/// Refait les catégories standard, each on the columns the shipped queries filter on:
		/// Magasin (stores, sales, targets, salespeople), MagasinCli and MagasinAcahtCompte (the
		/// store list), Societe, Pays, Monnaie (their table and the store's column), Client
		/// (members), Famille and Rayon (their table and the level below). The categories carry no
		/// label, so UserParams is not read.
		/// </summary>
		public static void ReconstructBuildinCategories(IParamsValues UserParams)
		{
			_BuiltinCategories = new[]
			{
				_Category("Magasin", "magasin.no_magasin", "entvte.no_magasin", "objectif.no_magasin", "vendeur.no_magasin"),
				_Category("MagasinCli", "magasin.no_magasin"),
				_Category("MagasinAcahtCompte", "magasin.no_magasin"),
				_Category("Societe", "societe.no_societe", "magasin.no_societe"),
				_Category("Pays", "pays.no_pays", "magasin.no_pays"),
				_Category("Monnaie", "monnaies.no_monnaies", "magasin.no_monnaies"),
				_Category("Client", "membre.no_membre"),
				_Category("Famille", "famille.no_famille", "sous_famille.no_famille"),
				_Category("Rayon", "rayon.no_rayon", "famille.no_rayon"),
			};
		}

		private static ExtractCategory _Category(string Id, params string[] Columns)
		{
			List<ExtractFieldInfos> fields = new List<ExtractFieldInfos>();
			foreach (string column in Columns)
			{
				string[] parts = column.Split('.');
				fields.Add(new ExtractFieldInfos(parts[0], parts[1]));
			}
			return new ExtractCategory(new ExtractCategoryInfos() { Id = Id, ConcernedFields = fields.ToArray() });
		}

		/// <summary>
		/// Composants de filtre inclus dans celui-ci. No caller adds one, so the list is empty.
		/// </summary>
		public FilterComponent[] GetFilterComponentsList()
		{
			return new FilterComponent[0];
		}

		/// <summary>
		/// Un traitement peut mêler plusieurs monnaies. Amounts of different currencies cannot be
		/// added up and no caller gives a rule allowing it, so a treatment over several currencies
		/// is split by currency (as MReport does on MultiMoneyReportException): always false.
		/// </summary>
		public bool CanMultiMonnaies()
		{
			return false;
		}
	}
}
