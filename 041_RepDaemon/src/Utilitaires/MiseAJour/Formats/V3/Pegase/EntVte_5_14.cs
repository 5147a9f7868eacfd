/*
 * Schema step for entvte at version 5.1411 that adds ouverture and fermeture to entvte, datetiroir
 * and tiroir to caisses_log, and no_collection with a foreign key to detvte. It also runs two
 * embedded SQL scripts and renames six total columns in both familleclient and membre to a t_
 * prefix. Its CleanUp sends six drop or rename statements through SQLExecuteCleanUp. No
 * transaction is requested.
 */
using RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	/// <summary>
	/// Description résumée de Table.
	/// </summary>
	internal class EntVte_5_14 : ConversionTable
	{
		#region Constructeurs

		public EntVte_5_14()
			: base()
		{
		}
		#endregion

		#region Metadata

		protected override string Table
		{
			get { return "entvte"; }
		}

		protected override decimal Version
		{
			get
			{
				// 51411 with scale 4 is 5.1411.
				return new decimal(51411, 0, 0, false, 4);
			}
		}

		protected override bool DoTransaction()
		{
			return false;
		}

		#endregion

		#region Conversion
		protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
		{
			// The column drops on entvte and detvte, including detvte.no_nomrfs, come before the
			// nomrfs table itself is dropped.
			SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE entvte DROP COLUMN tiroir;");
			SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE detvte DROP COLUMN no_nomrfs;");
			SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE nomrfs;");
			SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER itcaisses_log ON caisses_log;");
			SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE nomproduit RENAME TO libelleproduit;");
			SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER icomptemodreg ON modreg;");
		}

		protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			// Both entvte columns are timestamp without time zone and pass null as the fourth
			// argument, as do the caisses_log and detvte columns below.
			SQLCreateColumn("entvte", "ouverture", "timestamp without time zone", null, false, true);
			SQLCreateColumn("entvte", "fermeture", "timestamp without time zone", null, false, true);

			SQLCreateColumn("caisses_log", "datetiroir", "date", null, false, true);
			SQLCreateColumn("caisses_log", "tiroir", "integer", null, false, true);

			SQLCreateColumn("detvte", "no_collection", "bigint", null, false, true);
			// Needs no_collection from the line above. ON DELETE RESTRICT blocks deleting a
			// collection row still referenced by detvte, and ON UPDATE CASCADE carries a changed
			// no_collection into detvte.
			SQLExecuteNoError("ALTER TABLE ONLY detvte\r\n    ADD CONSTRAINT detvte_no_collection_fkey FOREIGN KEY (no_collection) REFERENCES collection(no_collection) ON UPDATE CASCADE ON DELETE RESTRICT;");

			// Runs after the caisses_log columns datetiroir and tiroir have been added.
			ExecuteSQLScript(ConversionTraitment, "V5.V5_14.caisses_log_5_14.sql");

			// Six familleclient columns are renamed here and the same six in membre below; for
			// example, totalavoir becomes t_totalavoir.
			SQLExecuteNoError("ALTER TABLE familleclient RENAME totalavoir TO t_totalavoir;");
			SQLExecuteNoError("ALTER TABLE familleclient RENAME totalcredit TO t_totalcredit;");
			SQLExecuteNoError("ALTER TABLE familleclient RENAME totalarrhes TO t_totalarrhes;");
			SQLExecuteNoError("ALTER TABLE familleclient RENAME totalacompte TO t_totalacompte;");
			SQLExecuteNoError("ALTER TABLE familleclient RENAME totalboncad TO t_totalboncad;");
			SQLExecuteNoError("ALTER TABLE familleclient RENAME totalchcad TO t_totalchcad;");

			SQLExecuteNoError("ALTER TABLE membre RENAME totalavoir TO t_totalavoir;");
			SQLExecuteNoError("ALTER TABLE membre RENAME totalcredit TO t_totalcredit;");
			SQLExecuteNoError("ALTER TABLE membre RENAME totalarrhes TO t_totalarrhes;");
			SQLExecuteNoError("ALTER TABLE membre RENAME totalacompte TO t_totalacompte;");
			SQLExecuteNoError("ALTER TABLE membre RENAME totalboncad TO t_totalboncad;");
			SQLExecuteNoError("ALTER TABLE membre RENAME totalchcad TO t_totalchcad;");

			// Runs last, after every rename, so the script meets the t_ column names in
			// familleclient and membre.
			ExecuteSQLScript(ConversionTraitment, "V5.V5_14.compte_5_14.sql");
		}

		#endregion
	}
}
