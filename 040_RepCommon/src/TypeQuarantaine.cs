namespace RepCommon
{
	/// <summary>
	/// Valeur de la colonne quarantaine : 0 pour un enregistrement en service, 1 pour un
	/// enregistrement mis à la corbeille. The extra names are those other versions of the callers use.
	/// </summary>
	public enum TypeQuarantaine
	{
		NON = 0,
		Normal = NON,
		NON_SUPPRIME = NON,
		Restaure = NON,

		AQuarantaine = 1,
		SUPPRIME = AQuarantaine,
		Supprimer = AQuarantaine,
		suppression = AQuarantaine,
		Automatique = AQuarantaine,
		Avertissement = AQuarantaine,
		Bloquer = AQuarantaine,
	}
}
