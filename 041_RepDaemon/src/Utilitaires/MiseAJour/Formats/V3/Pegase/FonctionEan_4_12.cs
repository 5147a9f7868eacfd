/*
 * Runs V4.V4_13.FonctionEan_4_13.sql inside a transaction for fonctionean, as a single unit of
 * progress.
 */
using System;
using System.Data.SqlClient;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class FonctionEan_4_12 : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "fonctionean";
			}
		}
		protected override decimal Version
		{
			get
			{
				// 41305 at scale 4 is 4.1305.
				return new decimal(41305, 0, 0, false, 4);
			}
		}
		protected override bool DoTransaction()
		{
			return true;
		}
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			this.ExecuteSQLScript(ConversionTraitment, "V4.V4_13.FonctionEan_4_13.sql");
			++Progress.Done;
		}
	}
}
