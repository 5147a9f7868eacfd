/*
 * Adds three text columns to magasin holding copies of its currency symbols and its company name,
 * runs the embedded script V3.Pegase.Magasin_3_50.sql, then fills the copies from monnaies and
 * societe in one update. CleanUp drops the pmagasin, psociete and pmonnaies triggers.
 */
using RepDaemon;
using System;
using System.Linq;
using System.Text;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Magasin_3_50:ConversionTable
    {

        protected override string Table => "magasin";

        protected override decimal Version => (decimal)3.49;

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteNoError("DROP TRIGGER pmagasin ON magasin;");
            SQLExecuteNoError("DROP TRIGGER psociete ON societe;");
            SQLExecuteNoError("DROP TRIGGER pmonnaies ON monnaies;");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            SQLCreateColumn("magasin", "t_symbole", "char(3)", "", true, true);
            SQLCreateColumn("magasin", "t_symbole2", "char(3)", "", true, true);
            SQLCreateColumn("magasin", "t_nomsociete", "character varying(50)", "", true, true);

            ExecuteSQLScript(ConversionTraitment, "V3.Pegase.Magasin_3_50.sql");
            var sql = new StringBuilder();
            sql.Append("UPDATE magasin SET ");
            // The update has no WHERE, so every shop is rewritten; a shop with no matching
            // currency or company gets NULL in t_symbole or t_nomsociete, while a missing second
            // currency becomes '' through COALESCE.
            sql.Append("t_symbole = (SELECT symbole FROM monnaies WHERE no_monnaies = magasin.no_monnaies), ");
            sql.Append("t_symbole2 = COALESCE((SELECT symbole FROM monnaies WHERE no_monnaies = magasin.no_double_monnaie), ''), ");
            sql.Append("t_nomsociete = (SELECT nom FROM societe WHERE no_societe = magasin.no_societe) ");
            SQLExecute(sql.ToString());
            Progress.Done++;
        }
    }
}
