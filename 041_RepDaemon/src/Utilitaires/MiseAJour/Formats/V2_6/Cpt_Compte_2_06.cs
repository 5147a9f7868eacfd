/*
 * Adds a libelle column of type character varying(50) to cpt_compte at version 2.0601, counted as
 * one progress unit.
 */
using System;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_6
{
    class Cpt_Compte_2_06 : ConversionTable
    {
        protected override string Table
        {
            get { return "cpt_compte"; }
        }
        protected override decimal Version
        {
            get { return 2.0601M; }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The default passed is a single space, not an empty string; values are capped at 50
            // characters.
            SQLCreateColumn("cpt_compte", "libelle", "character varying(50)", " ", true, true);

            Progress.Done++;
        }
    }
}
