/*
 * Sets an empty-string default on the libelle and description columns of si_critmod inside a
 * transaction at version 5.02 (50200 at scale 4). The cleanup override is empty.
 */
using System;
using System.Data.SqlClient;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class si_critmod_5_02 : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "si_critmod";
			}
		}

		protected override decimal Version
		{
			get
			{
				return new decimal(50200, 0, 0, false, 4);
			}
		}

		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			// A column default applies only to later inserts that omit the column; existing rows
			// keep their stored values.
			SQLExecute("ALTER TABLE si_critmod ALTER COLUMN libelle SET DEFAULT ''::character varying; ");
			SQLExecute("ALTER TABLE si_critmod ALTER COLUMN description SET DEFAULT ''::character varying;");
		}
	}
}
