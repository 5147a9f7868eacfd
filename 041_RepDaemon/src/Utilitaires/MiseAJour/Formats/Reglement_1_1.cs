/*
 * Sets new flag values on three existing payment modes matched by no_reglement, then inserts mode
 * 573440 with code 'ca'.
 */
using System;

// Gestion des règlements : chèque auto

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Reglement_1_1 : ConversionTable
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
            get { return (decimal)1.1002; }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            SQLExecuteNoError("UPDATE reglement SET flag = 2622464 WHERE no_reglement = '163840'"); // utilisez votre mode à la place
            SQLExecuteNoError("UPDATE reglement SET flag = 26216209 WHERE no_reglement = '311296'"); // CB
            SQLExecuteNoError("UPDATE reglement SET flag = 26216273 WHERE no_reglement = '327680'"); // CHQ

            // The values are positional, so they must follow the column order of reglement. The
            // insert has no conflict clause, so it fails when 573440 already exists.
            SQLExecuteNoError("INSERT INTO reglement VALUES(573440, null, 'ca', 'chèque automatique', 'chèque auto', 7343108, false, 0)"); // Chèque auto
        }
    }
}
