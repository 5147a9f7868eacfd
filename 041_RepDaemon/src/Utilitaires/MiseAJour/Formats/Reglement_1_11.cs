/*
 * Makes sure reglement holds the automatic discount row at version 1.11003. It inserts the row
 * with type 'ru' and its long and short labels, then sets its flag.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Reglement_1_11 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "reglement";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 1.11003M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            this.SQLExecuteNoError("INSERT INTO reglement (no_reglement, type_reg, libelle, libellecourt, flag) values (1000000 << 14, 'ru', 'remise automatique', 'remise auto', 7343108);");
            // The update runs whether or not the insert went in, so a row that was already present
            // also ends with this flag. The value differs from the one given in the insert.
            this.SQLExecuteNoError("UPDATE reglement SET flag = '7867396' WHERE no_reglement =  1000000 << 14;");

            Progress.Done++;
        }
    }
}
