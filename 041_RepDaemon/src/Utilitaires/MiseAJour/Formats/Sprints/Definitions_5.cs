/*
 * Adds an INTEGER column named protected to the definitions table through the base helper
 * SQLCreateColumn, at version 5, as a single progress step.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats.Sprints
{
    using TemplateObjet;

    public class Definitions_5 : ConversionTable
    {
        protected override string Table { get { return "definitions"; } }
        protected override decimal Version { get { return 5M; } }

        /// <summary>
        /// Answers false to the base class for this conversion.
        /// </summary>
        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            SQLCreateColumn("definitions", "protected", "INTEGER", "0", true, true);

            Progress.Done++;
        }
    }
}
