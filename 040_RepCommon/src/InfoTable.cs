namespace RepCommon
{
	/// <summary>
	/// Table, vue ou vue matérialisée du schéma public.
	/// </summary>
	public class InfoTable
	{
		public string Table { get; internal set; }

		public TypeTable TypeTable { get; internal set; }

		/// <summary>
		/// Rôle propriétaire
		/// </summary>
		public string Owner { get; internal set; }

		/// <summary>
		/// Colonnes, dans l'ordre de la table
		/// </summary>
		public DescriptionCollection<DescriptionChamp> Champs { get; } = new DescriptionCollection<DescriptionChamp>(c => c.Nom);

		public DescriptionCollection<DescriptionIndex> Index { get; } = new DescriptionCollection<DescriptionIndex>(i => i.Nom);

		/// <summary>
		/// Clés étrangères de cette table vers d'autres
		/// </summary>
		public DescriptionCollection<DescriptionRelation> RelationMontante { get; } = new DescriptionCollection<DescriptionRelation>(r => r.Name);

		/// <summary>
		/// Clés étrangères d'autres tables vers celle-ci
		/// </summary>
		public DescriptionCollection<DescriptionRelation> RelationDescendante { get; } = new DescriptionCollection<DescriptionRelation>(r => r.Name);

		/// <summary>
		/// The name, so an InfoTable can be written straight into SQL text.
		/// </summary>
		public override string ToString()
		{
			return Table;
		}
	}
}
