/*
 * Conversion step on si_site at version 2.0640. It runs V2.V2_6.si_site_2_064.sql as its single
 * progress unit, and DoTransaction answers true.
 */
using TemplateObjet;
using System;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_6
{
    class si_site_2_064 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_site"; }
        }
        protected override decimal Version
        {
            get { return 2.0640M; }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V2.V2_6.si_site_2_064.sql");

            Progress.Done++;
        }
    }
}
