using System.ComponentModel;

namespace RepCommon
{
	/// <summary>
	/// Type d'un bon de mouvement, colonne flag_type de entmvt, shown by
	/// ProcedureFormatage.PTypeRec and listed in the column's tooltip.
	/// </summary>
	public enum TypeMvt
	{
		[Description("Réception")]
		Reception = 0,

		[Description("Retour fournisseur")]
		Retour = 1,

		[Description("Transfert")]
		Transfert = 2,

		[Description("Entrée diverse")]
		Entree = 3,

		[Description("Sortie diverse")]
		Sortie = 4,
	}
}
