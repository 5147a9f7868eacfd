namespace RepCommon
{
	/// <summary>
	/// Colonne ou contrôle qui met en forme ses données par une procédure de formatage
	/// (ProcedureFormatage.P*), passed to it along with the row. No formatter reads a member of
	/// it, and callers outside a grid pass null.
	/// </summary>
	public interface IDonneeTransform
	{
	}
}
