namespace MelnoBex.Templates
{
	/// <summary>
	/// Objet fournissant le texte de son info-bulle
	/// </summary>
	public interface IMelnoBexTooltipBindable
	{
		/// <summary>
		/// Returns the text to show in the tooltip.
		/// </summary>
		string GetToolTip();
	}
}
