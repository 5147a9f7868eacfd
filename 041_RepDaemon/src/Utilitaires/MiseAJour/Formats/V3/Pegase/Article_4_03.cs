/*
 * Adds an article.qci column and fills it with the summed open remainder of each article's
 * movement-detail lines. It also gives mvtdet a maj column copied from the parent mvtlig row. Each
 * column is created before the UPDATE that writes it.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class Article_4_03 : ConversionTable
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
				// 4030000 at scale 6 gives the version value 4.03.
				return new decimal(4030000, 0, 0, false, 6);
			}
		}

		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			base.SQLCreateColumn("article", "qci", "integer", "0", true, true);

			this.SQLCreateColumn("mvtdet", "maj", "integer", "0", true, true);
			// This is a correlated subquery, so a detail line with no matching mvtlig row receives
			// NULL.
			this.SQLExecute("UPDATE mvtdet SET maj = (SELECT maj FROM mvtlig WHERE mvtlig.no_mvtlig = mvtdet.no_mvtlig)");

			StringBuilder sql = new StringBuilder();
			sql.Append("UPDATE article ");
			sql.Append("set qci = COALESCE( ");
			sql.Append("(SELECT SUM(d.qt_cde - d.qt_mvtcde - d.qt_a) FROM mvtdet AS d LEFT JOIN mvtlig AS l ON(l.no_mvtlig = d.no_mvtlig) WHERE d.no_article = article.no_article AND d.t_typeent =  x'20' :: integer AND l.maj = 2) ");
			sql.Append(", 0) ");
			// Only articles with at least one qualifying line above zero are updated, but the SUM
			// takes every qualifying line: remainders 5 and -2 give qci = 3. Other articles keep
			// the value set when the column was created.
			sql.Append("WHERE no_article IN( ");
			sql.Append("(SELECT d.no_article FROM mvtdet AS d LEFT JOIN mvtlig AS l ON(l.no_mvtlig = d.no_mvtlig) WHERE (d.qt_cde - d.qt_mvtcde - d.qt_a) > 0 AND d.t_typeent =  x'20' :: integer AND l.maj = 2) ");
			sql.Append(")");

			this.SQLExecute(sql.ToString());
			++Progress.Done;
		}
	}
}
