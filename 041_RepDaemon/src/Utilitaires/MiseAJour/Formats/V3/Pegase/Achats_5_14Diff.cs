/*
 * Delayed, transactional step for diff.suppachat at version 5.1400 that drops the achats and
 * compte tables only once the suppachat entry in tableversion is more than 150 days old. It reads
 * t_lastmodif and compares it with the current time. When the entry is old enough, it drops both
 * tables and reloads the SQL pool's schema on this connection; otherwise it throws PlusTard and
 * changes nothing.
 */
using System;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	/// <summary>
	/// Description résumée de Achats_5_14Diff.
	/// </summary>
	internal class Achats_5_14Diff : ConversionTable
	{
		#region Constructeurs

		public Achats_5_14Diff()
			: base()
		{
		}
		#endregion

		#region Metadata

		protected override string Table
		{
			get { return "diff.suppachat"; }
		}

		protected override decimal Version
		{
			get
			{
				return new decimal(51400, 0, 0, false, 4);
			}
		}

		protected override bool DoTransaction()
		{
			return true;
		}

		public override bool DoDelayed()
		{
			return true;
		}

		#endregion

		#region Conversion

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			// MaxValue is kept when no tableversion row comes back: Now minus MaxValue is
			// negative, so the 150-day test fails and PlusTard is thrown.
			DateTime lastModif = DateTime.MaxValue;
			((RepGestionBase.ContexteMetier)GetContexteMetier(ConversionTraitment)).SQLReader("SELECT t_lastmodif FROM tableversion where nomtable = 'suppachat'", delegate (SQLReaderResult data)
			{
				lastModif = data.DataReader.GetDateTime(0);
			});

			// TotalDays is fractional: 150 days and one hour gives about 150.04 and drops the
			// tables, while exactly 150.0 does not.
			if ((DateTime.Now - lastModif).TotalDays > 150)
			{
				SQLExecute("DROP TABLE achats cascade;");
				SQLExecute("DROP TABLE compte cascade;");
				// Runs after both DROPs, so the reload sees the database without achats and
				// compte.
				_RepDaemon.SqlPool.ReloadSchema(_SqlConnection);
			}
			else
				throw new PlusTard();
		}


		#endregion
	}
}
