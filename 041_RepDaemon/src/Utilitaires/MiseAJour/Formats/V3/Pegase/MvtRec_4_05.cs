/*
 * Converts mvtrec to version 4.0500 with the MvtRec_4_05 script. CleanUp drops the mvtrec table
 * and DoTransaction returns true.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class MvtRec_4_05 : ConversionTable
    {
        protected override string Table
        {
            get { return "mvtrec"; }
        }

        protected override decimal Version
        {
            get { return 4.0500m; }
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
			// Unlike MvtEnt_4_05 at the same version, this CleanUp is not empty: it drops the
			// whole table through SQLExecuteNoError.
			SQLExecuteNoError("DROP TABLE mvtrec;");
		}

		protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
			ExecuteSQLScript(ConversionTraitment, "V4.V4_05.MvtRec_4_05.sql");

			Progress.Done++;
        }
    }
}
