/*
 * Converts fonctiondesuivie to version 4.0503 by running the FonctionDeSuivie_4_05 script, with
 * DoTransaction returning false, and reports one unit of progress.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class FonctionDeSuivie_4_05 : ConversionTable
    {
        protected override string Table
        {
            get { return "fonctiondesuivie"; }
        }

        protected override decimal Version
        {
            get { return 4.0503m; }
        }

		protected override bool DoTransaction()
		{
			return false;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

			
			// This script is the only work of the step, and Done is incremented after it returns.
			ExecuteSQLScript(ConversionTraitment, "V4.V4_05.FonctionDeSuivie_4_05.sql");


            Progress.Done++;
        }
    }
}
