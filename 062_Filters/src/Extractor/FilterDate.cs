namespace Filters.Extractor
{
	/// <summary>
	/// Période d'un filtre de dates : its mode, and the year for AnneeX.
	/// </summary>
	public class FilterDate
	{
		public FilterDateData Mode;
		public int AnneeX;
	}
}
