namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	/// <summary>
	/// Description résumée de Table.
	/// </summary>
	internal partial class CorrectionDelete_5_10 : ConversionTable
	{
		#region Constructeurs

		/// <summary>
		/// Partial class holding no members here, so table, version and conversion steps all come
		/// from the base class or another part.
		/// </summary>
		public CorrectionDelete_5_10()
			: base()
		{
		}
		#endregion
	}
}
