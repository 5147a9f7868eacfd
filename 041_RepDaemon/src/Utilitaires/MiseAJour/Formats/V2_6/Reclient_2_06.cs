/*
 * Step keyed on the reclient table at version 2.0608. Its conversion runs the
 * V2.V2_6.Trigger_2_06.sql script as one progress unit, and DoTransaction answers true.
 */
using System;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_6
{
    class ReClient_2_06 : ConversionTable
    {
        protected override string Table
        {
            get { return "reclient"; }
        }
        protected override decimal Version
        {
            get { return 2.0608M; }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V2.V2_6.Trigger_2_06.sql");

            Progress.Done++;
        }
    }
}
