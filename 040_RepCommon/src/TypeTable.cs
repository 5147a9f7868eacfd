namespace RepCommon
{
	/// <summary>
	/// Nature d'un objet du schéma. TABLE, STD and Base are other names of Table.
	/// </summary>
	public enum TypeTable
	{
		Table = 0,
		TABLE = Table,
		STD = Table,
		Base = Table,
		View = 1,
		MaterializedView = 2,
	}
}
