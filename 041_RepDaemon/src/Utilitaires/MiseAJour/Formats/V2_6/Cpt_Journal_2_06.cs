/*
 * Adds an integer caisse column to cpt_journal with default -1 at version 2.0601, counted as one
 * progress unit.
 */
using System;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_6
{
    class Cpt_Journal_2_06 : ConversionTable
    {
        protected override string Table
        {
            get { return "cpt_journal"; }
        }
        protected override decimal Version
        {
            get { return 2.0601M; }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The default is passed as the string "-1", like the other SQLCreateColumn defaults.
            SQLCreateColumn("cpt_journal", "caisse", "integer", "-1", true, true);

            Progress.Done++;
        }
    }
}
