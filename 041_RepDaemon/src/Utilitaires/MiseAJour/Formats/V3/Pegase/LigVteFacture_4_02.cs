/*
 * Runs the embedded script V4.V4_02.LigVteFacture_4_02.sql for ligvtefacture at version 4.02
 * (402000 at scale 5). The transaction choice is left to the base class.
 */
using System;
using System.Data.SqlClient;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class LigVteFacture_4_02 : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "ligvtefacture";
			}
		}

		protected override decimal Version
		{
			get
			{
				return new decimal(402000, 0, 0, false, 5);
			}
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			this.ExecuteSQLScript(ConversionTraitment, "V4.V4_02.LigVteFacture_4_02.sql");
			++Progress.Done;
		}
	}
}
