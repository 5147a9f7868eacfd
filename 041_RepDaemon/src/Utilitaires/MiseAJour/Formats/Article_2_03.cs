/*
 * Recomputes four article counters stored on each critmod row for version 2.03, using one UPDATE
 * built from correlated subqueries and run as a single progress step.
 */
using System;
using System.Linq;
using System.Text;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Article_2_03 : ConversionTable
    {
        protected override string Table { get { return "article"; } }
        protected override decimal Version { get { return 2.03M; } }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
      
            System.Text.StringBuilder instructionMaj = new System.Text.StringBuilder();
            // There is no WHERE clause, so every critmod row is rewritten; a critmod with no
            // article gets 0 in all four counters, since count(*) over no rows is 0.
            instructionMaj.Append("UPDATE critmod SET ");          
            instructionMaj.Append("n_artenstock =(SELECT count(*) FROM article WHERE stock > 0 AND article.no_critmod = critmod.no_critmod), ");
            instructionMaj.Append("n_artencde = (SELECT count(*) FROM article WHERE cde > 0 AND article.no_critmod = critmod.no_critmod), ");
            instructionMaj.Append("n_artavecstockmin = (SELECT count(*) FROM article WHERE qsm > 0 AND article.no_critmod = critmod.no_critmod), ");
            // An article is in alert only when it has a minimum (qsm > 0) and stock is below it.
            // Stock 2 with qsm 5 counts here, in n_artavecstockmin and in n_artenstock; stock 5
            // with qsm 5 does not count here.
            instructionMaj.Append("n_artenalerte = (SELECT count(*) FROM article WHERE qsm > 0 and stock < qsm AND article.no_critmod = critmod.no_critmod) ");

            SQLExecuteNoError(instructionMaj.ToString());

            Progress.Done++;
        }
    }
}
