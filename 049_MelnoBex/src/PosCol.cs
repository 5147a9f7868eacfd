namespace MelnoBex
{
	/// <summary>
	/// Définit la position et la taille d'une colonne
	/// </summary>
	public struct PosCol
	{
		/// <summary>
		/// Numéro d'ordre de la colonne
		/// </summary>
		public int Order;
		/// <summary>
		/// Taille en pixel de la colonne
		/// </summary>
		public int Width;
		/// <summary>
		/// position de l'image dans la liste des images
		/// </summary>
		public int StateImageIndex;
	}
}
