/*
 * Adds defaultprinter and defaultpaper columns to etiquette outside a transaction, at version
 * 4.02001 (402001 at scale 5).
 */
using System;
using System.Data.SqlClient;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class Etiquette_4_02 : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "etiquette";
			}
		}

		protected override decimal Version
		{
			get
			{
				return new decimal(402001, 0, 0, false, 5);
			}
		}

		protected override bool DoTransaction()
		{
			return false;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			// Both columns are NOT NULL with a default, so PostgreSQL fills existing rows with
			// that default rather than rejecting the change.
			this.SQLExecuteNoError("ALTER TABLE etiquette ADD COLUMN defaultprinter VARCHAR(255) NOT NULL DEFAULT '';");
			this.SQLExecuteNoError("ALTER TABLE etiquette ADD COLUMN defaultpaper VARCHAR(255) NOT NULL DEFAULT '';");

			Progress.Done++;
		}
	}
}
