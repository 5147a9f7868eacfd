/*
 * At version 2.00000, adds a bigint no_si_entcdecli column to bon with a null default and an int
 * qteres column to detvte with default 0. It then runs the LienCdeClient_2_00 script.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class LienCdeClient_2_00 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "ligvtecdecli";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 2.00000M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // Table reports ligvtecdecli, but the columns created here go onto bon and detvte.
            this.SQLCreateColumn("bon", "no_si_entcdecli", "bigint", null, false, true);
            this.SQLCreateColumn("detvte", "qteres", "int", "0", true, true);

            this.ExecuteSQLScript(ConversionTraitment, "V2.V2_0.LienCdeClient_2_00.sql", false);

            Progress.Done++;
        }
    }
}
