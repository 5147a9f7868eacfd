using IOLicence;

namespace RepCommon.Constantes
{
	/// <summary>
	/// Constantes de la réplication
	/// </summary>
	public static class RepConstantes
	{
		/// <summary>
		/// Droit que tout le monde a sur les tables communes (création, modification, suppression :
		/// the right the shared lists' grids ask, Right_Common).
		/// </summary>
		public const CSTRights CRIGHTS_EVERYONE = CSTRights.Right_Common;
	}
}
