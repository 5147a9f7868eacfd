/*
 * Migration step for piece_jointe_imessage at version 8.011 that removes the
 * idelpiece_jointe_imessage trigger and its function.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    internal class piecejointeimessage_8_01 : ConversionTable
    {
        protected override string Table =>
            "piece_jointe_imessage";

        protected override decimal Version =>
            8.011m;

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
            // The trigger goes first because PostgreSQL refuses to drop a function that a trigger
            // still uses. IF EXISTS lets either statement pass when its object is already gone.
            SQLExecute("DROP TRIGGER IF EXISTS idelpiece_jointe_imessage ON piece_jointe_imessage");
            SQLExecute("DROP FUNCTION IF EXISTS idelpiece_jointe_imessage()");
        }
    }
}
