/*
 * Adds two nullable columns to dispotaille: libellefour as character varying(20) and coderef as
 * integer, both with no default. The conversion asks for a transaction.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class dispotaille_12_02 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "dispotaille";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 12.0220m;
            }
        }


        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {

        }


        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // Existing rows get NULL in both new columns, since no default is given.
            SQLCreateColumn("dispotaille", "libellefour", "character varying(20)", null, false, true);

            SQLCreateColumn("dispotaille", "coderef", "integer", null, false, true);
        }
    }

}
