/*
 * Fills three new article totals from sales lines at version 2.0200. It adds canet, paht and
 * catheo as numeric(14,4) columns, runs the DetVte_2_01 script, then sums each article's detvte
 * rows into the columns.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Article_2_01 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "article";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 2.0200M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The three columns are created before the UPDATE below, which writes into all of
            // them.
            this.SQLCreateColumn("article", "canet", "numeric(14,4)", "0", true, true);
            this.SQLCreateColumn("article", "paht", "numeric(14,4)", "0", true, true);
            this.SQLCreateColumn("article", "catheo", "numeric(14,4)", "0", true, true);

            this.ExecuteSQLScript(ConversionTraitment, "V2.V2_1.DetVte_2_01.sql", false);

            // For each article it sums its detvte rows: canet from pvt - remise, paht from pamp *
            // qt_vte, catheo from pv * qt_vte. An article with no detvte rows gets null from SUM,
            // and COALESCE turns that into 0. For example, rows (pvt 10, remise 2) and (pvt 5,
            // remise 0) give canet 13.
            this.SQLExecute("UPDATE article SET canet = COALESCE((SELECT SUM(d.pvt - d.remise) FROM detvte AS d WHERE d.no_article = article.no_article), 0), paht = COALESCE((SELECT SUM(d.pamp * d.qt_vte) FROM detvte AS d WHERE d.no_article = article.no_article), 0), catheo = COALESCE((SELECT SUM(d.pv * d.qt_vte) FROM detvte AS d WHERE d.no_article = article.no_article), 0)");

            Progress.Done++;
        }
    }
}
