/*
 * Splits the article committed-quantity counter into two columns and refills them from order
 * movement details. qci becomes qcim, a new qcip column is added, a script for mvtdet runs, and
 * then both columns are recomputed by correlated UPDATEs. Table reports mvtdet even though most
 * statements touch article.
 */
using System;
using RepCommon;
using RepGestionBase;
using Npgsql;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Article_4_040 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "mvtdet";
            }
        }

        // Conversion
        protected override decimal Version
        {

            get
            {
                return 4.043000M;
            }
        }



        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            this.SQLCreateColumn("article", "qcip", "integer", "0", true, true);
            // The rename has to happen before the UPDATE below, because that statement writes
            // qcim.
            this.SQLExecute("ALTER TABLE article RENAME qci  TO qcim;");
            this.ExecuteSQLScript(ConversionTraitment, "V4.V4_03.MvtDet_4_03.sql");
            // Sums the positive remainders qt_cde - qt_a - qt_mvtcde over type 32 (x'20') lines of
            // the same article. For example, 10-3-2 adds 5, while 2-2-1 gives -1 and is skipped.
            // COALESCE turns no match into 0.
            this.SQLExecute("UPDATE article SET qcim = COALESCE((SELECT SUM(qt_cde - qt_a - qt_mvtcde) FROM mvtdet WHERE qt_cde - qt_a - qt_mvtcde > 0 AND t_typeent = x'20'::integer AND mvtdet.no_article = article.no_article), 0) WHERE no_critmod IN(SELECT distinct no_critmod FROM mvtlig LEFT JOIN mvtmagasin USING(no_mvtmagasin) WHERE typeent = x'20' :: integer)");
            // Same remainder sum, but pooled over every article that shares this one's
            // no_libtaille and no_critmod and whose movement store links to this article's store.
            this.SQLExecute("UPDATE article SET qcip = COALESCE((SELECT SUM(qt_cde - qt_a - qt_mvtcde) FROM mvtdet LEFT JOIN mvtlig USING(no_mvtlig) LEFT JOIN mvtmagasin USING(no_mvtmagasin)  LEFT JOIN article AS a USING(no_article) WHERE qt_cde - qt_a - qt_mvtcde > 0 AND t_typeent = x'20'::integer AND mvtmagasin.no_magasinlien = article.no_magasin AND a.no_libtaille = article.no_libtaille AND  a.no_critmod = article.no_critmod), 0) WHERE no_critmod IN(SELECT distinct no_critmod FROM mvtlig LEFT JOIN mvtmagasin USING(no_mvtmagasin) WHERE typeent = x'20' :: integer)");
            Progress.Done++;
        }
    }
}
