/*
 * Adds a boolean gdefectueux column to detvte at version 4.0701.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4.V4_07
{
    public class Detvte_4_07 : ConversionTable
    {
        protected override string Table { get { return "detvte"; } }
        protected override decimal Version { get { return 4.0701M; } }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            SQLExecute(@"ALTER TABLE detvte ADD COLUMN gdefectueux boolean");
            // The false default applies only to rows inserted later; rows already present keep the
            // null that ADD COLUMN gave them.
            SQLExecute(@"ALTER TABLE detvte ALTER COLUMN gdefectueux SET DEFAULT false");
            Progress.Done++;
        }
    }
}
