/*
 * Replaces bit 1 of crontab.options with an explicit send_report_to value at version 4.99000.
 * CleanUp adds the column, and Conversion then moves every flagged job's profil user into it while
 * clearing the bit.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;
using RepCommon;
using RepMetier;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Crontab_4_05 : ConversionTable
    {
        protected override string Table
        {
            get { return "crontab"; }
        }

        protected override decimal Version
        {
            get { return 4.99000m; }
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
			// Conversion's UPDATE writes send_report_to, so the column must exist by then. NOT
			// NULL DEFAULT '' gives existing rows an empty string.
			SQLExecuteNoError("ALTER TABLE crontab ADD COLUMN send_report_to VARCHAR(255) NOT NULL DEFAULT ''");
		}

		protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

			// Example: a job with options 5 has bit 1 set, so it becomes 4 and takes the
			// utilisateur of the profil with the same no_profil. A job with options 4 is not
			// matched by the WHERE and is left untouched.
			SQLExecuteNoError("UPDATE crontab SET options = options & ~1, send_report_to = (SELECT utilisateur FROM profil WHERE no_profil = crontab.no_profil) WHERE (options & 1) > 0");

			Progress.Done++;
        }
    }
}
