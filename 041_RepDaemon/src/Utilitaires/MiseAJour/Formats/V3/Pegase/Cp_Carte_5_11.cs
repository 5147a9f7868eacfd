/*
 * Transactional step at version 5.13000 that creates the unique btree index k_crit_cp_carte on
 * cp_param(no_critmod). Its CleanUp drops an index of that same name through SQLExecuteCleanUp.
 */
using RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	/// <summary>
	/// Description résumée de Table.
	/// </summary>
	internal class Cp_Carte_5_11 : ConversionTable
	{
		#region Constructeurs

		public Cp_Carte_5_11()
			: base()
		{
		}
		#endregion

		#region Metadata

		protected override string Table
		{
			get { return "cp_carte"; }
		}

		protected override decimal Version
		{
			get
			{
				// 513000 with scale 5 is 5.13000.
				return new decimal(513000, 0, 0, false, 5);
			}
		}

		protected override bool DoTransaction()
		{
			return true;
		}

		#endregion

		protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
		{
			SQLExecuteCleanUp(CleanUpTraitment, "DROP INDEX  k_crit_cp_carte;");
		}

		protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			// PostgreSQL refuses to build this unique index while two cp_param rows share a
			// no_critmod, and also when an index with this name already exists.
			SQLExecute("CREATE UNIQUE INDEX k_crit_cp_carte\r\nON cp_param USING btree\r\n(no_critmod); ");
		}
	}
}
