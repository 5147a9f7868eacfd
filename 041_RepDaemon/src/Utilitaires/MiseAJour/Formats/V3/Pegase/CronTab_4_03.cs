/*
 * Sets quarantaine to 1 on the crontab rows whose operation names the PurgeTempFiles task, counted
 * as one unit of progress.
 */
using System;
using System.Data.SqlClient;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class CronTab_4_03 : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "crontab";
			}
		}

		protected override decimal Version
		{
			get
			{
				// 4030000 at scale 6 is 4.03.
				return new decimal(4030000, 0, 0, false, 6);
			}
		}

		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			// If no row matches, the UPDATE changes nothing.
			this.SQLExecuteNoError("UPDATE crontab SET quarantaine = 1 WHERE operation = 'RepDaemon|RepDaemon.TachesCron.PurgeTempFiles'");

			Progress.Done++;
		}
	}
}
