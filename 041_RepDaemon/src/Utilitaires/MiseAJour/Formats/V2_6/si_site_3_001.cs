/*
 * Version 3.0010 step that reports si_entcdecli and runs V2.V2_7.si_site_2_071.sql as one progress
 * unit. Its CleanUp drops the ipsrevsetthememodele trigger on thememodele.
 */
using System;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_6
{
    class si_site_3_001 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_entcdecli"; }
        }
        protected override decimal Version
        {
            get { return 3.0010M; }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // DROP TRIGGER without IF EXISTS fails in PostgreSQL when the trigger is absent; it is
            // sent through SQLExecuteNoError.
            SQLExecuteNoError("DROP TRIGGER ipsrevsetthememodele ON thememodele");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V2.V2_7.si_site_2_071.sql");

            Progress.Done++;
        }
    }
}
