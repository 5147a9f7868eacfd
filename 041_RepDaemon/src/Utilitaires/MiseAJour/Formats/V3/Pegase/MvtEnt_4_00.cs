/*
 * Converts the stock movement tables at version 4.00096. Conversion runs the MvtEnt_4_00 script,
 * then sets soustype on every enttrabar row with one UPDATE, and then runs the movement trigger
 * script. CleanUp drops nine movement and invoice tables with CASCADE. It also removes four
 * foreign keys from tracode and renames columns in tracode and enttrabar.
 */
using System;
using TemplateObjet;
using TemplateObjet.API;
using LoadResources;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;

using norteRo.Metier;
using norteRo.Metier.BaseSetup;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class MvtEnt_4_00 : ConversionTable
	{
		protected override string Table
		{
			get { return "mvtent"; }
		}

		protected override decimal Version
		{
			get { return 4.00096M; }
		}

		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
			// CASCADE also drops dependent objects such as foreign keys and views in other tables.
			SQLExecuteNoError("DROP TABLE mvtdet CASCADE;");
			SQLExecuteNoError("DROP TABLE mvtlig CASCADE;");
			SQLExecuteNoError("DROP TABLE mvtmagasinlien CASCADE;");
			SQLExecuteNoError("DROP TABLE mvtmagasin CASCADE;");
			SQLExecuteNoError("DROP TABLE mvtent CASCADE;");
			SQLExecuteNoError("DROP TABLE ligvtefacture CASCADE;");
			SQLExecuteNoError("DROP TABLE mvtmagasinfacture CASCADE;");
			SQLExecuteNoError("DROP TABLE facture CASCADE;");
			SQLExecuteNoError("DROP TABLE tralienbar CASCADE;");

			// The constraints are dropped first, then no_magasinc and no_magasind are renamed to
			// no_magasin and no_magasinlien.
			SQLExecuteNoError("ALTER TABLE tracode DROP CONSTRAINT tracode_no_magasind_fkey;");
			SQLExecuteNoError("ALTER TABLE tracode DROP CONSTRAINT tracode_no_magasinc_fkey;");
			SQLExecuteNoError("ALTER TABLE tracode DROP CONSTRAINT tracode_no_magasin_fkey;");
			SQLExecuteNoError("ALTER TABLE tracode DROP CONSTRAINT tracode_no_magasinlien_fkey;");

			SQLExecuteNoError("ALTER TABLE tracode RENAME no_magasinc  TO no_magasin");
			SQLExecuteNoError("ALTER TABLE tracode RENAME no_magasind  TO no_magasinlien");

			SQLExecuteNoError("ALTER TABLE enttrabar RENAME flag  TO \"typeent\"");
			SQLExecuteNoError("ALTER TABLE enttrabar RENAME flag  TO \"soustype\"");
			SQLExecuteNoError("ALTER TABLE enttrabar RENAME \"typeent\"  TO \"soustype\"");
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			this.ExecuteSQLScript(ConversionTraitment, "V3.Pegase.MvtEnt_4_00.sql");

			// The UPDATE has no WHERE, so every enttrabar row receives the same constant. The
			// value is formatted into the SQL text as an integer literal.
			SQLExecute(string.Format("UPDATE enttrabar SET soustype = {0}", 15728640));

			// Runs after the bulk UPDATE, so any trigger this script creates does not fire for
			// that update.
			this.ExecuteSQLScript(ConversionTraitment, "V3.Pegase.TriggerMVT_4_00.sql");

			Progress.Done++;
		}
	}
}
