/*
 * At version 4.045, sets t_dispo to true on every critmod that has at least one dispotaille row.
 * The dispotaille table itself is not changed.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class DispoTaille_4_042 : ConversionTable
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
            get { return 4.045m; }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

			// Rows whose t_dispo is NULL are not updated, because NULL != true evaluates to NULL
			// rather than true in SQL. DISTINCT in the subquery does not change which critmod rows
			// match.
			SQLExecute("UPDATE critmod SET t_dispo = true WHERE no_critmod In(SELECT distinct no_critmod FROM dispotaille) AND t_dispo != true");
			
			Progress.Done++;
        }
    }
}
