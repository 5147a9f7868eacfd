using RepCommon.Utilitaires;

namespace RepCommon
{
	/// <summary>
	/// Names that other versions of the callers give to session sorts.
	/// </summary>
	public static class RepSessionModes
	{
		/// <summary>
		/// Sessions qui travaillent comme un poste de travail
		/// </summary>
		public const SessionType FeLike = SessionType.FrontOffice | SessionType.MobileTerminal;

		public const SessionType Client = SessionType.FrontOffice;
	}
}
