/*
 * Zeroes qtrarep and qtraem on every article row where either is nonzero, then runs
 * V4.V4_03.MvtDet_4_03.sql. The version is 4.041095 (4041095 at scale 6). The reset always
 * precedes the script.
 */
using System;
using System.Data.SqlClient;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class MtvDet_4_041 : ConversionTable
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
				return new decimal(4041095, 0, 0, false, 6);
			}
		}
		
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			this.SQLExecute("UPDATE article SET qtrarep = 0, qtraem = 0 WHERE qtrarep <> 0 OR qtraem <> 0");

			this.ExecuteSQLScript(ConversionTraitment, "V4.V4_03.MvtDet_4_03.sql");

			++Progress.Done;

		}

	}
}
