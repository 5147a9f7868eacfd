/*
 * Renames two entmail columns for version 1.00002: n_cli_ret becomes n_cl_ret and filtre becomes
 * filtres. Each rename needs the old column name to still exist.
 */
using System;
using RepClient;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
	class EntMail_1_0 : ConversionTable
	{
		protected override string Table { get { return "entmail"; } }
		protected override decimal Version { get { return (decimal)1.00002; } }

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			SQLExecuteNoError("ALTER TABLE entmail RENAME n_cli_ret TO n_cl_ret;");
			SQLExecuteNoError("ALTER TABLE entmail RENAME filtre TO filtres;");
			Progress.Done++;
		}
	}
}
