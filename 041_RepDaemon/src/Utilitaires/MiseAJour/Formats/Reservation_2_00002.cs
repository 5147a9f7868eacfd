/*
 * Finishes the reservation rework at version 2.00002. It refills no_article on the details, makes
 * the new columns NOT NULL, drops no_libtaille, recomputes article.qrev from the detail
 * quantities, then runs the Reservation_2_00 script.
 */
using System;
using System.Linq;
using System.Text;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Reservation_2_00002 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "si_entcdecli";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 2.00002m;
            }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            StringBuilder sql = new StringBuilder();

            // This is the same fill as in Reservation_2_00. It has no WHERE clause, so it rewrites
            // no_article on every detail row, not only on those still null.
            sql.Append("UPDATE si_detcdecli SET ");
            sql.Append("no_article = (SELECT DISTINCT a.no_article ");
              sql.Append("FROM article AS a ");
              sql.Append("LEFT JOIN si_ligcdecli AS l ON(l.no_critmod = a.no_critmod) ");
              sql.Append("LEFT JOIN si_entcdecli AS e ON(l.no_si_entcdecli = e.no_si_entcdecli) ");
              sql.Append("WHERE a.no_libtaille = si_detcdecli.no_libtaille AND l.no_si_ligcdecli = si_detcdecli.no_si_ligcdecli AND e.no_magasin = a.no_magasin) ");

            this.SQLExecute(sql.ToString());

            this.SQLExecute("ALTER TABLE si_entcdecli ALTER COLUMN no_si_site DROP NOT NULL;");
            // no_si_site becomes optional and no_magasin becomes required. Any header whose
            // no_magasin is still null makes this ALTER fail.
            this.SQLExecute("ALTER TABLE si_entcdecli ALTER COLUMN no_magasin SET NOT NULL;");

            this.SQLExecute("ALTER TABLE si_ligcdecli ALTER COLUMN codeligne SET NOT NULL;");

            // SET NOT NULL fails if any detail still has no article. no_libtaille is dropped only
            // after this point, because the fill above reads it.
            this.SQLExecute("ALTER TABLE si_detcdecli ALTER COLUMN no_article SET NOT NULL;");
            this.SQLExecute("ALTER TABLE si_detcdecli DROP  COLUMN no_libtaille");

            sql = new StringBuilder();

            sql.Append("UPDATE article SET ");
            // For each article, qrev is the sum over its details of qte_cde - qte_exp - qte_annul;
            // for example, 10 - 3 - 2 gives 5. Articles that do not appear in si_detcdecli keep
            // their qrev.
            sql.Append("qrev = (SELECT SUM(qte_cde - qte_exp - qte_annul) FROM si_detcdecli WHERE si_detcdecli.no_article = article.no_article) ");
            sql.Append("WHERE article.no_article IN(SELECT DISTINCT no_article FROM si_detcdecli) ");

            this.SQLExecute(sql.ToString());

            this.ExecuteSQLScript(ConversionTraitment, "V2.V2_0.Reservation_2_00.sql", true);

            Progress.Done++;
        }
    }
}
