/*
 * Reports si_entcdecli as its table at version 2.0663. It runs V2.V2_6.si_site_2_067.sql as one
 * progress unit, and DoTransaction answers true.
 */
using System;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_6
{
    class si_site_2_067 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_entcdecli"; }
        }
        protected override decimal Version
        {
            get { return 2.0663M; }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V2.V2_6.si_site_2_067.sql");

            Progress.Done++;
        }
    }
}
