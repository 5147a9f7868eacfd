/*
 * Adds quarantaine to article and runs the Article_2_02 script. It then recomputes four per-model
 * article counters on every critmod row.
 */
using System;
using System.Text;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepClient;
using RepGestionBase;

using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
	class Article_2_02 : ConversionTable
	{
		protected override string Table { get { return "article"; } }
		protected override decimal Version { get { return (decimal)2.0204; } }

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			SQLExecuteNoError("ALTER TABLE article ADD COLUMN quarantaine integer NOT NULL DEFAULT 0");
			ExecuteSQLScript(ConversionTraitment, "V2.V2_2.Article_2_02.sql", false);

			//Calcul des articles et sousarticles avec stock mini
			StringBuilder a = new StringBuilder();
			// There is no WHERE clause, so every critmod row is updated. Each row gets counts of
			// its articles with stock > 0, with cde > 0, with qsm > 0, and with qsm > 0 and stock
			// below qsm. A model with no articles gets 0 in all four.
			a.Append("UPDATE critmod SET ");
			a.Append("n_artenstock =(SELECT ");
			a.Append("count(*) FROM article WHERE stock > 0 AND article.no_critmod = critmod.no_critmod), ");
			a.Append("n_artencde = (SELECT ");
			a.Append("count(*) FROM article WHERE cde > 0 AND article.no_critmod = critmod.no_critmod), ");
			a.Append("n_artavecstockmin = (SELECT ");
			a.Append("count(*) FROM article WHERE qsm > 0 AND article.no_critmod = critmod.no_critmod), ");
			a.Append("n_artenalerte = (SELECT ");
			a.Append("count(*) FROM article WHERE qsm > 0 and stock < qsm AND article.no_critmod = critmod.no_critmod) ");

			SQLExecuteNoError(a.ToString());

			Progress.Done++;
		}
	}
}
