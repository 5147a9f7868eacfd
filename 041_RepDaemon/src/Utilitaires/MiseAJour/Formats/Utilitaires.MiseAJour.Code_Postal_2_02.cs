/*
 * Brings alerte to version 2.0204 by running the embedded Alerte_AlerteArticle_2_02 script with
 * its last argument false, counted as one progress step.
 */
using System;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepGestionBase;
using RepClient;

using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
	class Alerte_2_02 : ConversionTable
	{
		protected override string Table { get { return "alerte"; } }
		protected override decimal Version { get { return (decimal)2.0204; } }

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			ExecuteSQLScript(ConversionTraitment, "V2.V2_2.Alerte_AlerteArticle_2_02.sql", false);

			Progress.Done++;
		}
	}
}
