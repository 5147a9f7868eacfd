/*
 * Moves article prices out of prix_tarification into columns on article, then drops that table.
 * Conversion copies tarification 16384 into pva, types every tarification, quarantines the others
 * that have no prices, and gives up to five remaining ones the columns pvb to pvf, which CleanUp
 * creates alongside pva. It counts as one progress step.
 */
using RepDaemon;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Article_3_03:ConversionTable
    {

        protected override string Table => "article";

        protected override decimal Version => (decimal)3.03;

        /// <summary>
        /// Each column is numeric(12,4); VACUUM ANALYZE then reclaims space and refreshes planner
        /// statistics on both tables.
        /// </summary>
        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            SQLCreateColumn("article", "pva", "numeric(12,4)", "0", true, true);
            SQLCreateColumn("article", "pvb", "numeric(12,4)", "0", true, true);
            SQLCreateColumn("article", "pvc", "numeric(12,4)", "0", true, true);
            SQLCreateColumn("article", "pvd", "numeric(12,4)", "0", true, true);
            SQLCreateColumn("article", "pve", "numeric(12,4)", "0", true, true);
            SQLCreateColumn("article", "pvf", "numeric(12,4)", "0", true, true);
            SQLExecuteNoError("vacuum analyse article");
            SQLExecuteNoError("vacuum analyse prix_tarification");
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // Only user-defined triggers are turned off, so the bulk updates on article run
            // without firing them; they are turned back on after the drop.
            SQLExecuteNoError("ALTER TABLE article DISABLE TRIGGER USER;");

            var UpdatePVA = new System.Text.StringBuilder();
            UpdatePVA.Append("UPDATE article ");
            UpdatePVA.Append("SET pva = ");
            // COALESCE turns a missing price into 0; an article with two rows for one tarification
            // makes the scalar subquery raise an error.
            UpdatePVA.Append("COALESCE((SELECT pt.pv  ");
            UpdatePVA.Append("FROM prix_tarification AS pt ");
            UpdatePVA.Append("WHERE pt.no_article = article.no_article AND pt.no_tarification = '16384'");
            UpdatePVA.Append("), 0)");
            SQLExecute(UpdatePVA.ToString());

            SQLCreateColumn("tarification", "type", "\"char\"", " ", true, false);
            SQLExecute("UPDATE tarification SET type = 'a'");
            SQLExecute(string.Format("UPDATE tarification SET quarantaine = 1 WHERE no_tarification <> 16384 and no_tarification NOT IN(SELECT DISTINCT no_tarification FROM prix_tarification)"));
            List<long> ListTarifications = new List<long>();
            
            // With no ORDER BY, the letter each tarification receives follows the order in which
            // the rows come back.
            var Reader = new SQLDirectReader(_SqlConnection, "SELECT no_tarification FROM tarification WHERE no_tarification <> 16384 AND quarantaine = 0;");
            Reader.DatasTraitment += ((SQLDirectReader _Reader, SQLReaderResult SqlDataResult) =>
            {
                while (SqlDataResult.DataReader.Read())
                {
                    ListTarifications.Add(SqlDataResult.DataReader.GetInt64(0));
                }
            });
           Reader.Execute(ConversionTraitment);

            // 98 is the character 'b', so the remaining lists take pvb, pvc and so on. The cleanup
            // creates the columns up to f, so only the first five of them get a column.
            int carIndex = 98;
            // Example: ids 20 then 35 come back; 20 gets type 'b' and its prices in pvb, 35 gets
            // 'c' and pvc, and any past the fifth keep type 'a'.
            foreach (long noTarification in ListTarifications.Take(5))
            {
                SQLExecute(string.Format("UPDATE tarification SET type = '{0}' WHERE no_tarification = {1}", (char)carIndex, noTarification));
                UpdatePVA = new StringBuilder();
                UpdatePVA.Append("UPDATE article ");
                UpdatePVA.AppendFormat("SET pv{0} = ", (char)carIndex);
                UpdatePVA.Append("COALESCE((SELECT pt.pv  ");
                UpdatePVA.Append("FROM prix_tarification AS pt ");
                UpdatePVA.AppendFormat("WHERE pt.no_article = article.no_article AND pt.no_tarification = '{0}'", noTarification);
                UpdatePVA.Append("), 0)");
                SQLExecute(UpdatePVA.ToString());
                carIndex++;
            }

            // Dropped only after every copy, since each update reads from it.
            SQLExecute("DROP TABLE prix_tarification;");
            SQLExecuteNoError("ALTER TABLE article ENABLE TRIGGER USER;");
            Progress.Done++;
        }
    }
}
