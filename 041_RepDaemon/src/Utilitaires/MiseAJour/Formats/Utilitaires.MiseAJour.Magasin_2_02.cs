/*
 * Replaces negative pamp values at version 2.02. In article the value comes from the article's own
 * pa, and in detvte from the pa of the line's article.
 */
using System;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepClient;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
	class Pamp_2_02 : ConversionTable
	{
		protected override string Table { get { return "pamp"; } }
		protected override decimal Version { get { return (decimal)2.020000; } }

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			SQLExecute("UPDATE article SET pamp = pa WHERE pamp < 0");
			// COALESCE turns a null pa into 0. A detvte line with no matching article still gets
			// NULL from the subquery.
			SQLExecute("UPDATE detvte SET pamp = (SELECT COALESCE(pa, 0) FROM article WHERE article.no_article = detvte.no_article ) WHERE pamp < 0");
			Progress.Done++;
		}
	}
}
