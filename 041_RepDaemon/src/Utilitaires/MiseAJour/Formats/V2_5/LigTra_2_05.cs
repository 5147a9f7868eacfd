/*
 * At version 2.0506, adds the numeric(16,4) columns pvhtc and pvhtd to both ligtra and enttra,
 * four columns in all. It then runs the embedded script V2.V2_5.LigTra_2_05.sql.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_5
{
    class LigTra_2_05 : ConversionTable
    {
        protected override string Table => "ligtra";
        protected override decimal Version => 2.0506M;

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            SQLCreateColumn("ligtra", "pvhtc", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("ligtra", "pvhtd", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("enttra", "pvhtc", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("enttra", "pvhtd", "numeric(16,4)", "0", true, true);
            // The script runs after all four columns exist.
            ExecuteSQLScript(ConversionTraitment, "V2.V2_5.LigTra_2_05.sql", true);
        }
    }
}
