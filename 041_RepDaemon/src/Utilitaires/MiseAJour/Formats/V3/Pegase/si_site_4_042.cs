/*
 * Moves si_site to version 4.04300 with all its database work in CleanUp, which runs the
 * si_site_4_042 clean script. Conversion itself only reports one unit of progress.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class si_site_4_042 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_site"; }
        }

        protected override decimal Version
        {
            get { return 4.04300m; }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
			// The script goes through ExecuteSQLCleanScript with CleanUpTraitment, not through the
			// ExecuteSQLScript call used by the other steps.
			ExecuteSQLCleanScript(CleanUpTraitment, "V4.V4_04.si_site_4_042.sql");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
			Progress.Todo = 1;

			
			Progress.Done++;
		}

	}
}
