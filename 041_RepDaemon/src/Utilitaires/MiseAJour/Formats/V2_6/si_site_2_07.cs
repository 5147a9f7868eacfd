/*
 * Reports si_entcdecli as its table at version 2.070. It runs the V2.V2_7.si_site_2_07.sql script
 * as one progress unit, and DoTransaction answers true.
 */
using System;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_6
{
    class si_site_2_07 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_entcdecli"; }
        }
        protected override decimal Version
        {
            // Equal to 2.0700M, the version of Remiseaveugle_2_06 and the V2_7 steps.
            get { return 2.070M; }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V2.V2_7.si_site_2_07.sql");

            Progress.Done++;
        }
    }
}
