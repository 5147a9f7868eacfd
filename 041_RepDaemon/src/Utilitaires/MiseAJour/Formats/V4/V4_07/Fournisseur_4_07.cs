/*
 * Adds an integer gdefectueux column to fournisseur at version 4.0700 through SQLCreateColumn,
 * whereas detvte gets a boolean column with the same name.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4.V4_07
{
    public class Fournisseur_4_07 : ConversionTable
    {
        protected override string Table { get { return "fournisseur"; } }
        protected override decimal Version { get { return 4.0700M; } }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            SQLCreateColumn("fournisseur", "gdefectueux", "integer", "1", true, true);
            Progress.Done++;
        }
    }
}
