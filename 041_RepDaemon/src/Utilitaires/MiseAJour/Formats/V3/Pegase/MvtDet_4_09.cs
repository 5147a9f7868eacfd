/*
 * Runs the embedded script V4.V4_03.MvtDet_4_03.sql, then recomputes article.qcim from mvtdet
 * lines whose t_typeent is 32, as one progress step.
 */
using RepDaemon;
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class MvtDet_4_09:ConversionTable
    {

        protected override string Table => "mvtdet";

        protected override decimal Version => (decimal)4.09;

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V4.V4_03.MvtDet_4_03.sql");

            //Requête SQL permettant de recalculer le champ qcim sur article
            const string SQLCommand = "UPDATE article SET qcim = " +
            "COALESCE((SELECT SUM(GREATEST(qt_cde - qt_a - qt_mvtcde, 0)) " +
            "FROM mvtdet WHERE t_typeent = 32 and mvtdet.no_article = article.no_article AND qt_cde - qt_a - qt_mvtcde > 0) " +
            " , 0) " +
            "WHERE no_article IN(SELECT distinct no_article FROM mvtdet WHERE t_typeent = 32 and qt_cde - qt_a - qt_mvtcde > 0 " +
            "UNION SELECT no_article FROM article WHERE qcim != 0)";
            // Each line adds qt_cde - qt_a - qt_mvtcde when positive: 10, 3 and 2 add 5, while 4,
            // 3 and 2 give -1 and are left out. Articles with no such line but a nonzero qcim are
            // updated too and reset to 0 by COALESCE.
            SQLExecute(SQLCommand);
            Progress.Done++;
        }
    }
}
