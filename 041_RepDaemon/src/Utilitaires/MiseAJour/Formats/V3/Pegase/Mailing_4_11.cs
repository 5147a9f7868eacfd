/*
 * Runs V4.V4_13.Mailing_4_13.sql inside a transaction at version 4.1308 (41308 at scale 4), as one
 * unit of progress. Its cleanup drops two tables through SQLExecuteCleanUp, mailingmembre first
 * and then mailing.
 */
using System;
using System.Data.SqlClient;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class Mailing_4_11 : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "mailing";
			}
		}
		protected override decimal Version
		{
			get
			{
				return new decimal(41308, 0, 0, false, 4);
			}
		}

		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
			this.SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE mailingmembre;");
			this.SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE mailing;");
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			this.ExecuteSQLScript(ConversionTraitment, "V4.V4_13.Mailing_4_13.sql");
			++Progress.Done;
		}
	}
}
