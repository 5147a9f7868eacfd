/*
 * Delayed step at version 5.14001 that fills null ticket and annulation values in ligvte in
 * batches of up to 1000 rows, then makes each column NOT NULL. It runs without a transaction and
 * uses the replicator context's SQLExecute. The row count returned by that call decides when each
 * loop stops.
 */
using RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase;
using RepGestionBase.Replication;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	/// <summary>
	/// Description résumée de EntVteDiff_5_14.
	/// </summary>
	internal class EntVteDiff_5_14 : ConversionTable
	{
		#region Constructeurs

		public EntVteDiff_5_14()
			: base()
		{
		}
		#endregion

		#region Metadata
		protected override string Table
		{
			get { return "diff.entvte"; }
		}

		protected override decimal Version
		{
			get
			{
				return new decimal(514001, 0, 0, false, 5);
			}
		}
		protected override bool DoTransaction()
		{
			return false;
		}

		public override bool DoDelayed()
		{
			return true;
		}

		#endregion

		#region Conversion
		protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			RepGestionBase.ContexteReplicateur cm = (RepGestionBase.ContexteReplicateur)GetContexteMetier(ConversionTraitment);
			long updated;
			do
			{
				// Hours 8 to 21 inclusive, i.e. 08:00 to 21:59, add a one-second pause before each
				// batch; outside those hours batches run back to back.
				if (DateTime.Now.Hour >= 8 && DateTime.Now.Hour <= 21)
					System.Threading.Thread.Sleep(1000);

				// Each UPDATE touches at most 1000 null rows: with 2500 nulls the counts are 1000,
				// 1000, 500 and 0, and the zero ends the loop.
				updated = cm.SQLExecute("UPDATE ligvte SET ticket = 0 WHERE no_ligvte IN(SELECT no_ligvte FROM ligvte WHERE ticket is null LIMIT 1000)");
			} while (updated != 0);

			// Placed after the loop because PostgreSQL rejects SET NOT NULL while any null ticket
			// remains; the same holds for annulation below.
			SQLExecuteNoError("ALTER TABLE ligvte ALTER COLUMN ticket SET NOT NULL;");

			do
			{
				if (DateTime.Now.Hour >= 8 && DateTime.Now.Hour <= 21)
					System.Threading.Thread.Sleep(1000);

				updated = cm.SQLExecute("UPDATE ligvte SET annulation = false WHERE no_ligvte IN(SELECT no_ligvte FROM ligvte WHERE annulation is null LIMIT 1000)");
			} while (updated != 0);

			SQLExecuteNoError("ALTER TABLE ligvte ALTER COLUMN annulation SET NOT NULL;");
		}

		#endregion
	}
}
