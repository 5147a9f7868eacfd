/*
 * Runs the article 1.9 script, then fills four per-critmod counters from article, each counting
 * the articles that share the critmod's no_critmod and meet one condition.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class Article_1_9 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 5;
            base.ExecuteSQLScript(ConversionTraitment, "V1.V1_9.Article_1_9.sql", false);
            // These UPDATEs need the n_art* columns that Critmod_1_9 adds. Example: a critmod
            // whose articles have stock 5, 0 and 2 gets n_artenstock 2.
            base.SQLExecuteNoError("UPDATE critmod SET n_artenstock = COALESCE((SELECT COUNT(stock) FROM article WHERE article.no_critmod = critmod.no_critmod AND article.stock > 0), 0);");
            base.SQLExecuteNoError("UPDATE critmod SET n_artencde = COALESCE((SELECT COUNT(cde) FROM article WHERE article.no_critmod = critmod.no_critmod AND article.cde > 0), 0);");
            // An article is in alert when it has a positive minimum qsm and its stock is below it:
            // qsm 10 with stock 4 counts, and qsm 0 never does.
            base.SQLExecuteNoError("UPDATE critmod SET n_artenalerte = COALESCE((SELECT COUNT(stock) FROM article WHERE article.no_critmod = critmod.no_critmod AND (article.qsm > 0 AND article.stock < article.qsm)), 0);");
            base.SQLExecuteNoError("UPDATE critmod SET n_artavecstockmin = COALESCE((SELECT COUNT(qsm) FROM article WHERE article.no_critmod = critmod.no_critmod AND article.qsm > 0), 0);");
            Progress.Done++;
        }

        protected override string Table =>
            "article";

        protected override decimal Version =>
            1.19007M;
    }
}
