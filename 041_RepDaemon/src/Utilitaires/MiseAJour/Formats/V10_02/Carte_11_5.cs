/*
 * Adds card-index columns to carte, his_carte and ligvte, and a remisecarte column to detvte. All
 * four run in one conversion step.
 */
using RepCommon;
using RepGestionBase;
using RepMetier;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_02
{
    class Carte_11_5 : ConversionTable
    {
        protected override string Table => "carte";

        protected override decimal Version => (decimal)11.050700;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The integer carteindex is added with the same definition on carte, his_carte and
            // ligvte.
            SQLCreateColumn("carte", "carteindex", "integer", null, false, true);

            SQLCreateColumn("his_carte", "carteindex", "integer", null, false, true);

            SQLCreateColumn("ligvte", "carteindex", "integer", null, false, true);
            // numeric(12,4) keeps 4 digits after the point and 8 before it, so the largest value
            // is 99999999.9999.
            SQLCreateColumn("detvte", "remisecarte", "numeric(12,4)", null, false, true);
        }
    }
}
