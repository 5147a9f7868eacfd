/*
 * Adds a date_dispo column of type date, with no NOT NULL constraint, to dispotaille at version
 * 4.044. CleanUp is empty and DoTransaction is not overridden here.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class DispoTaille_4_041 : ConversionTable
    {
        protected override string Table
        {
            get { return "dispotaille"; }
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {

        }

        protected override decimal Version
        {
            get { return 4.044m; }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

			// This uses SQLExecute rather than the NoError variant, and ADD COLUMN fails in the
			// database if date_dispo already exists.
			SQLExecute("ALTER TABLE dispotaille ADD COLUMN date_dispo date;");
			
			Progress.Done++;
        }
    }
}
