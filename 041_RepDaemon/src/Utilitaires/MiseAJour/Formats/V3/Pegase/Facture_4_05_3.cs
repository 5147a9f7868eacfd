/*
 * Runs the script V4.V4_05.Facture_4_05_3.sql outside a transaction, under table name
 * facturetrigeur and version 4.0507 (40507 at scale 4), as one unit of progress.
 */
using System;
using System.Data.SqlClient;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class Facture_4_05_3 : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "facturetrigeur";
			}
		}
		protected override decimal Version
		{
			get
			{
				return new decimal(40507, 0, 0, false, 4);
			}
		}

		protected override bool DoTransaction()
		{
			return false;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			this.ExecuteSQLScript(ConversionTraitment, "V4.V4_05.Facture_4_05_3.sql");

			++Progress.Done;
		}
	}
}
