/*
 * Creates the piece_jointe tables at version 2.0402 by running V2.V2_4.PieceJointe_2_04.sql with a
 * true third argument. Its CleanUp override drops piece_jointe_data, piece_jointe_imessage and
 * piece_jointe.
 */
using TemplateObjet;
using RepGestionSQL;
using RepCommon;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Piecejointe_2_04 : ConversionTable
    {
        protected override string Table
        {
            get { return "piece_jointe"; }
        }
        protected override decimal Version
        {
            get { return 2.0402M; }
        }

        /// <summary>
        /// Answers true, as several other steps here do; si_entcdecli_2_06 answers false.
        /// </summary>
        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // piece_jointe is dropped last. In PostgreSQL a plain DROP TABLE fails while a foreign
            // key from another table still refers to it, which matters if the first two tables
            // reference it.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE piece_jointe_data ");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE piece_jointe_imessage ");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE piece_jointe ");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V2.V2_4.PieceJointe_2_04.sql", true);

            Progress.Done++;
        }
    }
}
