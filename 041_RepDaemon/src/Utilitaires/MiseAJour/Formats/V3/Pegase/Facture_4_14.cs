/*
 * Adds vd_raisonsociale and ac_raisonsociale (varchar 38) to facture and gives both an
 * empty-string default. It then blanks stored values that are a lone apostrophe and runs the
 * Facture_4_05_3 script again, at version 4.1403.
 */
using System;
using System.Data.SqlClient;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class Facture_4_14 : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "facture";
			}
		}


		protected override decimal Version
		{
			get
			{
				return new decimal(41403, 0, 0, false, 4);
			}
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			base.SQLCreateColumn("facture", "vd_raisonsociale", "character varying(38)", "", true, true);
			base.SQLCreateColumn("facture", "ac_raisonsociale", "character varying(38)", "", true, true);
			base.SQLExecuteNoError("ALTER TABLE facture ALTER COLUMN vd_raisonsociale SET DEFAULT ''::character varying;");
			base.SQLExecuteNoError("ALTER TABLE facture ALTER COLUMN ac_raisonsociale SET DEFAULT ''::character varying;");
			// In SQL, '''' is a one-character string holding an apostrophe, so only values exactly
			// equal to ' are emptied. The columns are created first so that these statements can
			// find them.
			this.SQLExecuteNoError("UPDATE facture SET vd_raisonsociale = '' WHERE vd_raisonsociale = '''';");
			this.SQLExecuteNoError("UPDATE facture SET ac_raisonsociale = '' WHERE ac_raisonsociale = '''';");
			this.ExecuteSQLScript(ConversionTraitment, "V4.V4_05.Facture_4_05_3.sql");

			Progress.Done++;

		}
	}
}
