namespace RepCommon
{
	/// <summary>
	/// Colonne d'une table
	/// </summary>
	public class DescriptionChamp
	{
		public string Nom { get; internal set; }

		/// <summary>
		/// Type as PostgreSQL names it, for example "character varying(50)" or "bigint".
		/// </summary>
		public string Type { get; internal set; }

		/// <summary>
		/// Longueur maximale d'un texte : -1 for a text without limit, 0 for a column that is
		/// not text.
		/// </summary>
		public int Taille { get; internal set; }

		public bool NotNull { get; internal set; }

		public override string ToString()
		{
			return Nom;
		}
	}
}
