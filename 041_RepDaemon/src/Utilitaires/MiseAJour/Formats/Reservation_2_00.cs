/*
 * Starts the si_entcdecli reservation rework at version 2.0000. It adds columns to the header,
 * line and detail tables, then fills them in. Headers get no_magasin from their si_site. Lines get
 * a numbered codeligne within their order. Details get the article that matches their line's
 * critmod, their no_libtaille and the header's store.
 */
using System;
using System.Linq;
using System.Text;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Reservation_2_00 : ConversionTable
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
                return 2.0000M;
            }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // All seven columns are created before the three updates that write into them.
            this.SQLCreateColumn("si_entcdecli", "no_magasin", "bigint", null, false, false);
            this.SQLCreateColumn("si_entcdecli", "date_annulation", "date", null, false, false);
            this.SQLCreateColumn("si_entcdecli", "typecommande", "int", "0", true, false);

            this.SQLCreateColumn("si_ligcdecli", "codeligne", "bigint", null, false, false);
            this.SQLCreateColumn("si_ligcdecli", "date_pre", "date", null, false, false);

            this.SQLCreateColumn("si_detcdecli", "date_pre", "date", null, false, false);
            this.SQLCreateColumn("si_detcdecli", "no_article", "bigint", null, false, false);

            StringBuilder sql = new StringBuilder();

            sql.Append("UPDATE si_entcdecli SET ");
            sql.Append("no_magasin = (SELECT s.no_magasin FROM si_site AS s WHERE s.no_si_site = si_entcdecli.no_si_site) ");
            // Headers without a site are skipped and keep no_magasin null. A site id with no
            // si_site row also yields null.
            sql.Append("WHERE si_entcdecli.no_si_site IS NOT NULL ");

            this.SQLExecute(sql.ToString());

            sql = new StringBuilder();

            sql.Append("UPDATE si_ligcdecli SET ");
            // The subquery counts the order's lines whose number is at most this one, so lines are
            // numbered 1, 2, 3 in no_si_ligcdecli order. The count is then shifted left 14 bits,
            // so the third line gets 3 << 14 = 49152.
            sql.Append("codeligne = (SELECT COUNT(*) ");
              sql.Append("FROM si_ligcdecli AS l ");
              sql.Append("WHERE l.no_si_entcdecli = si_ligcdecli.no_si_entcdecli AND l.no_si_ligcdecli <= si_ligcdecli.no_si_ligcdecli");
              sql.Append(") << 14 ");

            this.SQLExecute(sql.ToString());

            sql = new StringBuilder();

            sql.Append("UPDATE si_detcdecli SET ");
            // When no article matches, the subquery yields null. If several distinct articles
            // match, PostgreSQL rejects the update, because a scalar subquery may return only one
            // row.
            sql.Append("no_article = (SELECT DISTINCT a.no_article ");
              sql.Append("FROM article AS a ");
              sql.Append("LEFT JOIN si_ligcdecli AS l ON(l.no_critmod = a.no_critmod) ");
              sql.Append("LEFT JOIN si_entcdecli AS e ON(l.no_si_entcdecli = e.no_si_entcdecli) ");
              sql.Append("WHERE a.no_libtaille = si_detcdecli.no_libtaille AND l.no_si_ligcdecli = si_detcdecli.no_si_ligcdecli AND e.no_magasin = a.no_magasin) ");

            this.SQLExecute(sql.ToString());
        }
    }
}
