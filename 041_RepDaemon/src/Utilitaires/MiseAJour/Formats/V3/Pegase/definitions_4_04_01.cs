/*
 * Prepares the definitions schema at version 4.04011 inside a requested transaction. It renumbers
 * category values, adds a selector column to definitions, and adds a no_definitions column to
 * mini_report_profil. It drops the old mini_report_profil_unique constraint and links the new
 * column to definitions by a cascading foreign key. Every statement goes through
 * SQLDirectReader.Execute one after another, and progress is one unit.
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
	internal class definitions_4_04_01 : ConversionTable
	{
		protected override string Table
		{
			get { return "definitions"; }
		}

		protected override decimal Version
		{
			get { return 4.04011M; }
		}

		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			// Each old value n becomes 2 to the power n (3 to 8, 2 to 4, 1 to 2, 0 to 1). The
			// highest value goes first so that no row is moved twice. If 1 to 2 ran before 2 to 4,
			// a row starting at 1 would end at 4.
			SQLDirectReader executeQuery = new SQLDirectReader(_SqlConnection, "UPDATE definitions SET category = 8 WHERE category = 3");
			executeQuery.Execute(ConversionTraitment);

			executeQuery = new SQLDirectReader(_SqlConnection, "UPDATE definitions SET category = 4 WHERE category = 2");
			executeQuery.Execute(ConversionTraitment);

			executeQuery = new SQLDirectReader(_SqlConnection, "UPDATE definitions SET category = 2 WHERE category = 1");
			executeQuery.Execute(ConversionTraitment);

			executeQuery = new SQLDirectReader(_SqlConnection, "UPDATE definitions SET category = 1 WHERE category = 0");
			executeQuery.Execute(ConversionTraitment);

			executeQuery = new SQLDirectReader(_SqlConnection, "ALTER TABLE definitions ADD COLUMN selector VARCHAR(255) NOT NULL DEFAULT ''");
			executeQuery.Execute(ConversionTraitment);

			// Left nullable here because existing rows only get a value when definitions_4_04
			// copies reports over.
			executeQuery = new SQLDirectReader(_SqlConnection, "ALTER TABLE mini_report_profil ADD COLUMN no_definitions BIGINT");
			executeQuery.Execute(ConversionTraitment);

			// The old uniqueness rule is dropped now and rebuilt on no_definitions by
			// definitions_4_04_03.
			executeQuery = new SQLDirectReader(_SqlConnection, "ALTER TABLE mini_report_profil DROP CONSTRAINT mini_report_profil_unique");
			executeQuery.Execute(ConversionTraitment);

			executeQuery = new SQLDirectReader(_SqlConnection, "ALTER TABLE mini_report_profil ADD CONSTRAINT mini_report_profil_no_definitions_fkey FOREIGN KEY (no_definitions) REFERENCES definitions (no_definitions) MATCH SIMPLE ON UPDATE CASCADE ON DELETE CASCADE");
			executeQuery.Execute(ConversionTraitment);

			Progress.Done++;
		}
	}
}
