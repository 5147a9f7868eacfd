using RepCommon.Utilitaires;

namespace RepCommon
{
	/// <summary>
	/// Names that other versions of the callers give to session sorts.
	/// </summary>
	public static class TypeDeSession
	{
		/// <summary>
		/// Session qui écrit dans la base : un poste de travail
		/// </summary>
		public const SessionType SQLSession = SessionType.FrontOffice;

		/// <summary>
		/// Session de synchronisation : un autre réplicateur
		/// </summary>
		public const SessionType SyncSession = SessionType.Replication;
	}
}
