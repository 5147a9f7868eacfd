namespace MelnoBex.Designers
{
	/// <summary>
	/// Contrôle exposant un contrôle imbriqué pour le concepteur
	/// </summary>
	public interface ISupportNestedDesigner
	{
		/// <summary>
		/// Returns the inner control that the designer should expose.
		/// </summary>
		System.Windows.Forms.Control GetNestedControl();
	}
}
