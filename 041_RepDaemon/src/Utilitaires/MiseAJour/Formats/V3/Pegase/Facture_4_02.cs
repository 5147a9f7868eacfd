/*
 * Runs the embedded script V4.V4_02.Facture_4_02.sql for facture at version 4.02002 (402002 at
 * scale 5), and registers a cleanup that drops facture.t_symbole. DoTransaction is not overridden,
 * so the base class decides.
 */
using System;
using System.Data.SqlClient;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class Facture_4_02 : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "facture";
			}
		}

		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
			this.SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE facture DROP COLUMN t_symbole");
		}

		protected override decimal Version
		{
			get
			{
				return new decimal(402002, 0, 0, false, 5);
			}
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			this.ExecuteSQLScript(ConversionTraitment, "V4.V4_02.Facture_4_02.sql");
			++Progress.Done;
		}
	}
}
