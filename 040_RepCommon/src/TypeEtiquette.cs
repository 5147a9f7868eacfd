namespace RepCommon
{
	/// <summary>
	/// Type d'un modèle d'étiquette (etiquette.typeetiquette). The label steps write 0 by default
	/// (the column's), 2 for the zone labels, 3 and 4 for the QR-code ones and 5 for the movement
	/// reference labels; the customer labels (Etiquette_4_05) take the value left, 1.
	/// </summary>
	public enum TypeEtiquette
	{
		Client = 1,
	}
}
