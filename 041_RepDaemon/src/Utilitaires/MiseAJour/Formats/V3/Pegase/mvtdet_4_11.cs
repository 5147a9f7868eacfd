/*
 * Runs V4.V4_03.MvtDet_4_03.sql, the same script MtvDet_4_041 and MtvDet_4_04 use, inside a
 * transaction at version 4.1103 (41103 at scale 4), as one unit of progress.
 */
using System;
using System.Data.SqlClient;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class MvtDet_4_11 : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "mvtdet";
			}
		}

		protected override decimal Version
		{
			get
			{
				return new decimal(41103, 0, 0, false, 4);
			}
		}

		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			this.ExecuteSQLScript(ConversionTraitment, "V4.V4_03.MvtDet_4_03.sql");

			++Progress.Done;
		}

	}
}
