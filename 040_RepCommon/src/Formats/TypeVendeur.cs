using System.ComponentModel;

namespace RepCommon.Formats
{
	/// <summary>
	/// Affichage d'un vendeur dans les listes (LocalComportement.TypeVendeur), for seller 5
	/// "Martin Léa": each value says what ProcedureFormatage.PVendeur shows. SalerStuff and
	/// StuffSaler, the names other versions use, show as SalerStaff and StaffSaler; they keep
	/// their own numbers, as callers test them side by side.
	/// </summary>
	public enum TypeVendeur
	{
		[Description("Code - Nom Prénom")]
		SalerStaff = 0,

		[Description("Nom Prénom - Code")]
		StaffSaler = 1,

		[Description("Nom Prénom")]
		TakerLabels = 2,

		[Description("Initiales")]
		Initial = 3,

		[Description("Code")]
		Ordinal = 4,

		[Description("Nom")]
		Caractere = 5,

		[Description("Prénom")]
		Grade = 6,

		[Description("Code - Nom Prénom")]
		SalerStuff = 7,

		[Description("Nom Prénom - Code")]
		StuffSaler = 8,
	}
}
