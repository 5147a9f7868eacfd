namespace Filters.Extractor
{
	/// <summary>
	/// Période retenue par un filtre de dates (catégorie "Date.*") : given by name or by number.
	/// </summary>
	public enum FilterDateData
	{
		Tout,
		Jour,
		Semaine,
		Mois,
		Annee,
		AnneeX
	}
}
