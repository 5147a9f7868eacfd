/*
 * Adds three columns to ligvte, though Table reports entvte: heure as a timestamp without time
 * zone, tag up to 50 characters and message up to 255, each with null as the fourth argument.
 */
using RepDaemon;
using RepGestionSQL;
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class EntVte_5_16:ConversionTable
    {

        protected override string Table => "entvte";

        protected override decimal Version => (decimal)5.16;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            SQLCreateColumn("ligvte", "heure", "timestamp without time zone", null, false, true);
            SQLCreateColumn("ligvte", "tag", "character varying(50)", null, false, true);
            SQLCreateColumn("ligvte", "message", "character varying(255)", null, false, true);
        }
    }
}
