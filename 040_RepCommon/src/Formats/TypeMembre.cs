using System.ComponentModel;

namespace RepCommon.Formats
{
	/// <summary>
	/// Affichage d'un membre (client) dans les listes (LocalComportement.TypeMembre), for member
	/// 42 "Durand Paul": each value says what ProcedureFormatage.PMembre shows.
	/// </summary>
	public enum TypeMembre
	{
		[Description("Nom Prénom")]
		NomPrenom = 0,

		[Description("Numéro - Nom Prénom")]
		Identifiant = 1,

		[Description("Nom Prénom (Numéro)")]
		MembreReference = 2,
	}
}
