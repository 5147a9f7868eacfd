/*
 * Brings the facture table to this step by running one embedded SQL script, which counts as a
 * single unit of progress. Its cleanup removes the facturelien and facturelig tables, each through
 * its own SQLExecuteCleanUp call.
 */
using RepDaemon;
using RepGestionSQL;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class Facture_10_00 : ConversionTable
	{
		protected override string Table
		{
			get { return "facture"; }
		}

		protected override decimal Version
		{
			get { return 10.0008M; }
		}

		protected override bool DoTransaction()
		{
            // On modifie la récurrence d'un enregistrement déjà créé, pour ce faire on release la transaction
            return false;
		}

		protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
		{
            SQLExecuteCleanUp(CleanUpTraitment, @"drop table facturelien");
            SQLExecuteCleanUp(CleanUpTraitment, @"drop table facturelig");

        }

		protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
            Progress.Todo = 1;
            // The script is looked up by its dotted resource name and run with the conversion's
            // progress object.
            ExecuteSQLScript(ConversionTraitment, @"V10.V10_00.facture_10_00.sql");
		}
	}
}
