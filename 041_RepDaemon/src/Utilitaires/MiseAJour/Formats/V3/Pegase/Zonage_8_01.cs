using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    /// <summary>
    /// Adds the zonage column to modele and to critmod, both as varchar(50); "zonage" only keys
    /// the step's version.
    /// </summary>
    internal class Zonage_8_01 : ConversionTable
    {
        protected override string Table =>
            "zonage";

        protected override decimal Version =>
            8.01m;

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
            SQLCreateColumn("modele", "zonage", "varchar(50)", "", false, true);
            SQLCreateColumn("critmod", "zonage", "varchar(50)", "", false, true);
        }
    }
}
