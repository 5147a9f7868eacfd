/*
 * Reports si_entcdecli as its table at version 2.068. It runs V2.V2_6.si_site_2_068.sql as one
 * progress unit, and DoTransaction answers true.
 */
using System;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_6
{
    class si_site_2_068 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_entcdecli"; }
        }
        protected override decimal Version
        {
            // 2.068M compares equal to 2.0680M, because decimal comparison ignores trailing zeros.
            get { return 2.068M; }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V2.V2_6.si_site_2_068.sql");

            Progress.Done++;
        }
    }
}
