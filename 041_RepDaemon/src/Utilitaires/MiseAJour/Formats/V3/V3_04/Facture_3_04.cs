/*
 * The conversion does no schema work and only reports one unit to do and one done. All statements
 * are in CleanUp, which drops the facture table, a constraint and the ligvte.no_facture column.
 */
using RepGestionSQL;
using System;
using RepDaemon;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V3_04
{
	class Facture_3_04 : ConversionTable
	{
        protected override string Table { get { return "facture"; } }
        protected override decimal Version { get { return 3.0402M; } }

		protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
		{
			// CASCADE also drops objects that depend on facture, such as foreign keys in other
			// tables that point at it.
			SQLExecuteNoError("DROP TABLE facture CASCADE;");
			SQLExecuteNoError("ALTER TABLE facture DROP CONSTRAINT ligvte_no_magasin_fkey;");
			SQLExecuteNoError("ALTER TABLE ligvte DROP COLUMN no_facture;");
		}

		protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            
            Progress.Done++;
        }
    }
}
