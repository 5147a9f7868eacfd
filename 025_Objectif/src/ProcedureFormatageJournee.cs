/*
 * Builds a sales day label from the weekday text of ProcedureFormatage.PJourSemaine followed by
 * the day of month.
 */
using System;
using TemplateObjet.ParamsControl;
using RepCommon;

namespace Objectif
{
	/// <summary>
	/// Formatages des données
	/// </summary>
	public static class ProcedureFormatageJournee
	{
		#region Formatage des dates et journees


		public static string PJourneeDeVente(IParamsValues UserParams, 
			IDonneeTransform IDonneeTransform, params object[] Reader)
		{
			// Reader[0] must be a DateTime; any failure, including the cast, yields an empty
			// string.
			try
			{
				return string.Format("{0} {1}", 
					ProcedureFormatage.PJourSemaine(UserParams, IDonneeTransform, Reader), 
					((DateTime)Reader[0]).Day);
			}
			catch
			{
				return "";
			}
		}

		#endregion
	}
}
