using RepCommon.Utilitaires;

namespace RepCommon
{
	/// <summary>
	/// What a session may do, as the bits of its SessionType that allow it.
	/// </summary>
	public static class SessionCaps
	{
		/// <summary>
		/// Échanger des opérations de réplication
		/// </summary>
		public const SessionType ManageRepOp = SessionType.Replication;
	}
}
