/*
 * Adds a pvht column with default 0 to both ligcde and entcde, then runs V2.V2_5.LigCde_2_05.sql.
 * The step is tagged version 2.0503.
 */
using System;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class LigCde_2_05 : ConversionTable
    {
        protected override string Table
        {
            get { return "ligcde"; }
        }

        protected override decimal Version
        {
            get
            {
                return 2.0503M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // numeric(16,4) holds up to 12 digits before the point and 4 after, e.g.
            // 123456789012.3456.
            SQLCreateColumn("ligcde", "pvht", "numeric(16,4)", "0", true, true);
            SQLCreateColumn("entcde", "pvht", "numeric(16,4)", "0", true, true);
            ExecuteSQLScript(ConversionTraitment, "V2.V2_5.LigCde_2_05.sql", true);
        }
    }
}
