using System.ComponentModel;

namespace RepCommon.Formats
{
	/// <summary>
	/// Affichage d'un magasin dans les listes (LocalComportement.TypeMagasin), for store 12
	/// "paris nord" in "Paris": each value says what ProcedureFormatage.PMagasin shows. Any other
	/// value shows "12 - Paris nord".
	/// </summary>
	public enum TypeMagasin
	{
		[Description("Code")]
		Numerique = 0,

		[Description("Initiales")]
		Initiale = 1,

		[Description("Code sur trois caractères")]
		Caractere = 2,

		[Description("Nom")]
		Nom = 3,

		[Description("Code - Nom (Ville)")]
		Description = 4,
	}
}
