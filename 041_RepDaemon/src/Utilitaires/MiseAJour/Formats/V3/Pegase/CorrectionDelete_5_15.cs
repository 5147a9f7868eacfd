/*
 * Step at version 5.150 that drops four named constraints, one each from critcode, params_base,
 * params_magasin_profil and params_profil. It runs without a transaction and with an empty
 * CleanUp, issuing each ALTER as its own SQLExecuteNoError call.
 */
using System;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	/// <summary>
	/// Description résumée de CorrectionDelete_5_15.
	/// </summary>
	internal class CorrectionDelete_5_15 : ConversionTable
	{
		#region Constructeurs

		public CorrectionDelete_5_15()
			: base()
		{
		}
		#endregion

		#region Metadata

		protected override string Table
		{
			get { return "correctiondelete"; }
		}

		protected override decimal Version
		{
			get
			{
				// 5150 with scale 3 is 5.150.
				return new decimal(5150, 0, 0, false, 3);
			}
		}

		protected override bool DoTransaction()
		{
			return false;
		}

		#endregion

		#region Conversion

		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			// The names follow PostgreSQL's default table_column_key form for unique constraints,
			// so after these drops no_code and params_key are no longer held unique by them.
			SQLExecuteNoError("ALTER TABLE critcode DROP CONSTRAINT critcode_no_code_key;");
			SQLExecuteNoError("ALTER TABLE params_base DROP CONSTRAINT params_base_params_key_key;");
			SQLExecuteNoError("ALTER TABLE params_magasin_profil DROP CONSTRAINT params_magasin_profil_params_key_key;");
			SQLExecuteNoError("ALTER TABLE params_profil DROP CONSTRAINT params_profil_params_key_key;");
		}


		#endregion
	}
}
