/*
 * Converts mvtcde to version 4.0504 with the MvtCde_4_05 script. CleanUp drops the mvtcde table,
 * and DoTransaction returns true.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class MvtCde_4_05 : ConversionTable
    {
        protected override string Table
        {
            get { return "mvtcde"; }
        }

        protected override decimal Version
        {
            get { return 4.0504m; }
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
			// Drops the whole mvtcde table through SQLExecuteNoError, the same call used for the
			// drops in the other CleanUp methods here.
			SQLExecuteNoError("DROP TABLE mvtcde;");
		}

		protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
			ExecuteSQLScript(ConversionTraitment, "V4.V4_05.MvtCde_4_05.sql");

			Progress.Done++;
        }
    }
}
