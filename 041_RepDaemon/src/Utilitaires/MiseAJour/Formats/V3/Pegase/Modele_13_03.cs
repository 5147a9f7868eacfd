/*
 * Creates garantielegale and garantiedure as varchar(50) columns on both modele and detvte through
 * SQLCreateColumn.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class Modele_13_03 : ConversionTable
	{
		protected override string Table
		{
			get { return "modele"; }
		}

		protected override decimal Version
		{
			get { return 13.03000m; }
		}

		protected override bool DoTransaction()
		{
			return false;
		}

		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			// Each pair uses identical names and types on both tables, with a null default
			// argument and the same two flags, so the columns stay alike in modele and detvte.
			SQLCreateColumn("modele", "garantielegale", "varchar(50)", null, false, true);
			SQLCreateColumn("modele", "garantiedure", "varchar(50)", null, false, true);
			SQLCreateColumn("detvte", "garantielegale", "varchar(50)", null, false, true);
			SQLCreateColumn("detvte", "garantiedure", "varchar(50)", null, false, true);
		}
	}
}
