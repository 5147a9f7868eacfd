/*
 * At version 2.0500, adds a numeric(16,4) pvht column to both ligmvt and entmvt, then runs the
 * embedded script V2.V2_5.LigMvt_2_05.sql.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_5
{
    class LigMvt_2_05 : ConversionTable
    {
        protected override string Table => "ligmvt";
        protected override decimal Version => 2.0500M;

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            SQLCreateColumn("ligmvt", "pvht", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("entmvt", "pvht", "numeric(16,4)", "0", true, true);
            // The script runs only after both pvht columns have been created.
            ExecuteSQLScript(ConversionTraitment, "V2.V2_5.LigMvt_2_05.sql", true);
        }
    }
}
