/*
 * Runs V4.V4_03.MvtDet_4_03.sql, creates an AFTER INSERT OR UPDATE row trigger on mvtmagasin, and
 * renames mvtdet.maj to t_maj. The version is 4.04 (4040000 at scale 6).
 */
using System;
using System.Data.SqlClient;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class MtvDet_4_04 : ConversionTable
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
				return new decimal(4040000, 0, 0, false, 6);
			}
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			this.ExecuteSQLScript(ConversionTraitment, "V4.V4_03.MvtDet_4_03.sql");

			// PostgreSQL needs the function pmvtmagasinapres() to exist when the trigger is
			// created, and the script runs before this line.
			this.SQLExecute("CREATE TRIGGER pmvtmagasinapres AFTER INSERT OR UPDATE ON mvtmagasin FOR EACH ROW  EXECUTE PROCEDURE pmvtmagasinapres();");
			this.SQLExecute("ALTER TABLE mvtdet RENAME maj  TO t_maj;");

			++Progress.Done;
		}

	}
}
