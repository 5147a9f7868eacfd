namespace RepCommon
{
	/// <summary>
	/// Clé étrangère vue depuis une table. On the referencing table it is upward
	/// (RelationMontante): ForeignTable is the referenced table. On the referenced table it is
	/// downward (RelationDescendante): ForeignTable is the referencing table. Index and
	/// ForeignIndex are positions in the Champs of this table and of ForeignTable.
	/// </summary>
	public class DescriptionRelation
	{
		/// <summary>
		/// Nom de la contrainte
		/// </summary>
		public string Name { get; internal set; }

		public bool IsValidated { get; internal set; }

		public string ForeignTable { get; internal set; }

		public int[] Index { get; internal set; }

		public int[] ForeignIndex { get; internal set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
