namespace MelnoBex.Templates
{
	/// <summary>
	/// Modèles de boutons
	/// </summary>
	public enum VButtonTemplateType
	{
		/// <summary>
		/// Values are positional with no explicit numbers, so inserting one renumbers every value
		/// after it.
		/// </summary>
		OK,
		Add,
		Cancel,
		Apply,
		Close,
		Select,
		Create,
		Modify,
		Delete,
		DeleteAll,
		Restauration,
		Edition,
		CronTab,
		See,
		Clone,
		Refuser,
		Assistant,
		BTN_MOINS,
		Niveau2,
		/// <summary>
		/// French names that the windows use for the same templates.
		/// </summary>
		Ok = OK,
		Annuler = Cancel,
		Fermer = Close,
	}
}
