namespace Filters.Extractor
{
	/// <summary>
	/// Filtre d'une catégorie de dates ("Date.*") : the numbers kept or left out, and the period.
	/// </summary>
	public class DateFilter : Filter
	{
		public FilterDate Date { get; } = new FilterDate();

		public DateFilter(FilterMode SaveMode) : base(SaveMode)
		{
		}
	}
}
