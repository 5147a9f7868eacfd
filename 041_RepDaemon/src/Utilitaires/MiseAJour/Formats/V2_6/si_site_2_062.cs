/*
 * Version 2.0621 step on si_site whose only SQL is in CleanUp: the V2.V2_6.si_site_clean_2_062.sql
 * script. Conversion just reports one unit of work.
 */
using System;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_6
{
    class si_site_2_062 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_site"; }
        }
        protected override decimal Version
        {
            get { return 2.0621M; }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            ExecuteSQLCleanScript(CleanUpTraitment, "V2.V2_6.si_site_clean_2_062.sql");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            Progress.Done++;
        }
    }
}
