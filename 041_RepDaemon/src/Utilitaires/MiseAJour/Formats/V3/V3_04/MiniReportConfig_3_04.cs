/*
 * Creates the mini_report_profil table with one SQL statement built from string fragments, and
 * drops the table again in cleanup.
 */
using RepDaemon;
using RepGestionSQL;
using System;
using System.Linq;
using System.Text;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V3_04
{
    class MiniReportConfig_3_04 : ConversionTable
    {
        protected override string Table { get { return "mini_report_profil"; } }
        protected override decimal Version { get { return 3.0400M; } }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, @"DROP TABLE mini_report_profil");      
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The fragments are joined with no separator, so each column or constraint fragment
            // must end with its own comma, except the last one before the closing parenthesis.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("CREATE TABLE mini_report_profil (");
            sb.Append("no_mini_report_profil bigint NOT NULL,");
            sb.Append("location text NOT NULL,");
            sb.Append("no_profil bigint NOT NULL,");
            sb.Append("no_mr_report bigint NOT NULL,");
            // no_mini_report_profil is the primary key, and a row is rejected if another row
            // already has the same location, no_profil and no_mr_report.
            sb.Append("CONSTRAINT mini_report_profil_unique UNIQUE (location, no_profil, no_mr_report),");
            sb.Append("CONSTRAINT mini_report_profil_pkey PRIMARY KEY(no_mini_report_profil)");
            sb.Append(")");

            SQLExecute(sb.ToString());

            Progress.Done++;
        }
    }
}
