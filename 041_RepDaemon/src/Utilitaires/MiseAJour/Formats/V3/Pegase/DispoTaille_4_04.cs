/*
 * Adds size availability for version 4.043: Conversion adds a t_dispo boolean column to critmod,
 * runs the DispoTaille script, then creates a row trigger on dispotaille. CleanUp issues the
 * reverse statements.
 */
using System;
using TemplateObjet;
using TemplateObjet.API;
using LoadResources;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using norteRo.Metier;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class DispoTaille_4_04 : ConversionTable
	{
		protected override string Table
		{
			get { return "dispotaille"; }
		}

		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
			// Removes the table, the added critmod column and the trigger, each as a separate
			// statement.
			SQLExecuteNoError("DROP TABLE dispotaille CASCADE;");
			SQLExecuteNoError("ALTER TABLE critmod DROP COLUMN t_dispo;");

			SQLExecuteNoError("DROP TRIGGER pdispotaille ON dispotaille;");
		}

		protected override decimal Version
		{
			get { return 4.043M; }
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{ // pas d'import des anciennes dispo
			Progress.Todo = 1;

			this.SQLCreateColumn("critmod", "t_dispo", "boolean", "false", true, false);
			ExecuteSQLScript(ConversionTraitment, "V4.V4_04.DispoTaille_4_04.sql");
			// Runs after the script because CREATE TRIGGER needs both the dispotaille table and
			// the pdispotaille() function to exist already; each inserted row then calls that
			// function.
			SQLExecute("CREATE TRIGGER pdispotaille AFTER INSERT ON dispotaille FOR EACH ROW  EXECUTE PROCEDURE pdispotaille();");

			Progress.Done++;
		}
	}
}
