/*
 * Finishes the report move at version 4.0403 inside a requested transaction. It rebuilds
 * mini_report_profil_unique over location, no_profil and no_definitions, then drops the
 * no_mr_report column. It then makes no_definitions NOT NULL and drops the mr_report table.
 */
using System;
using TemplateObjet;
using TemplateObjet.API;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using Npgsql;
using Filters;

using norroZo;

using norteRo.Metier;
using norteRo.Metier.BaseSetup;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class definitions_4_04_03 : ConversionTable
	{
		protected override string Table
		{
			get { return "definitions"; }
		}

		protected override decimal Version
		{
			get { return 4.04030M; }
		}

		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			SQLDirectReader executeQuery = new SQLDirectReader(_SqlConnection, "ALTER TABLE mini_report_profil ADD CONSTRAINT mini_report_profil_unique UNIQUE (location, no_profil, no_definitions)");
			executeQuery.Execute(ConversionTraitment);

			executeQuery = new SQLDirectReader(_SqlConnection, "ALTER TABLE mini_report_profil DROP COLUMN no_mr_report");
			executeQuery.Execute(ConversionTraitment);

			// PostgreSQL rejects SET NOT NULL while any row still has a null no_definitions, so
			// every link must already have been filled by definitions_4_04.
			executeQuery = new SQLDirectReader(_SqlConnection, "ALTER TABLE mini_report_profil ALTER COLUMN no_definitions SET NOT NULL");
			executeQuery.Execute(ConversionTraitment);

			// The last statement, after nothing in mini_report_profil refers to mr_report any
			// more.
			executeQuery = new SQLDirectReader(_SqlConnection, "DROP TABLE mr_report");
			executeQuery.Execute(ConversionTraitment);

			Progress.Done++;
		}
	}
}
