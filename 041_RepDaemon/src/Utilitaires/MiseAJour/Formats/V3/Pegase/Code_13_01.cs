/*
 * Runs a script for the code table and rebuilds the k_ean_type_num index as a partial expression
 * index over the numeric cast of code.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class Code_13_01 : ConversionTable
	{
		protected override string Table
		{
			get { return "code"; }
		}

		protected override decimal Version
		{
			get { return 13.01020m; }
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
			ExecuteSQLScript(ConversionTraitment, "V13.V13_01.autocalculcode_slow_fix.sql");
			// Dropping first matters: IF NOT EXISTS alone would keep an older index of that name.
			SQLExecute("DROP INDEX IF EXISTS public.k_ean_type_num;");
			// Every row whose type is 0, 1, 10 or 14 must hold a code castable to numeric, or
			// building the index fails.
			SQLExecute(@"CREATE INDEX IF NOT EXISTS k_ean_type_num
    ON public.code USING btree
    ((code::numeric) ASC NULLS LAST, type ASC NULLS LAST)
    TABLESPACE pg_default
    WHERE type in(0,1, 10, 14);");
		}
	}
}
