namespace RepCommon.Constantes
{
	/// <summary>
	/// Forme des numéros donnés par la réplication : un compteur décalé de BITSSHIFT bits, plus
	/// le NUR du service qui l'a donné dans les bits bas.
	/// </summary>
	public static class ConstId
	{
		/// <summary>
		/// Nombre de bits du NUR
		/// </summary>
		public const int BITSSHIFT = 14;

		/// <summary>
		/// Masque du NUR dans un numéro
		/// </summary>
		public const long IDNUMMASK = (1L << BITSSHIFT) - 1;
	}
}
