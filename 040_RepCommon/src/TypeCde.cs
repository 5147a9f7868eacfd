using System.ComponentModel;

namespace RepCommon
{
	/// <summary>
	/// Type d'une commande, colonne flag_type de entcde, shown by ProcedureFormatage.PTypeCde and
	/// listed in the column's tooltip.
	/// </summary>
	public enum TypeCde
	{
		[Description("Commande fournisseur")]
		Fournisseur = 0,

		[Description("Commande client")]
		Client = 1,

		[Description("Réassort")]
		Reassort = 2,

		[Description("Commande Internet")]
		Internet = 3,
	}
}
