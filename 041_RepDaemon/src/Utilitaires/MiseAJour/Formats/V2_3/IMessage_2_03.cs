/*
 * Adds a priority integer column to imessage at version 2.0300, passing 50 alongside the type, and
 * reports the work as one unit of progress.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_3
{
    class IMessage_2_03 : ConversionTable
    {
        protected override string Table => "imessage";
        protected override decimal Version => 2.0300M;

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            SQLCreateColumn("imessage", "priority", "integer", "50", true, true);
            Progress.Done += 1;
        }
    }
}
