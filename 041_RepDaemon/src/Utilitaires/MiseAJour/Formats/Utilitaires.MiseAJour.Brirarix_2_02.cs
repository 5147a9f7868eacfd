/*
 * Upgrades entvte to 2.0224. It adds findejournee and controle to entvte and typevente to ligvte,
 * drops countdebit and maxdebit, and runs the EntVte_2_02 script. It then flags some sale lines in
 * typevente.
 */
using System;
using System.Text;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepClient;
using RepGestionBase;

using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
	class Entvte_2_02 : ConversionTable
	{
		protected override string Table { get { return "entvte"; } }
		protected override decimal Version { get { return (decimal)2.0224; } }

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			SQLCreateColumn("entvte", "findejournee", "boolean", "false", true, true);
			SQLCreateColumn("entvte", "controle", "text", "", true, true);
			SQLCreateColumn("ligvte", "typevente", "integer", "0", true, true);
			SQLExecuteNoError("ALTER TABLE entvte DROP COLUMN countdebit;");
			SQLExecuteNoError("ALTER TABLE entvte DROP COLUMN maxdebit;");
			ExecuteSQLScript(ConversionTraitment, "V2.V2_2.EntVte_2_02.sql", true);
			// Lignes
			StringBuilder linevteupdate = new StringBuilder();
			// Sets bit 1 of typevente on each ligvte line that has a modreg payment whose
			// reglement flag, masked with 133693440, equals 1048576. Running it again changes
			// nothing further, and typevente must already exist.
			linevteupdate.Append("UPDATE ligvte SET typevente = typevente | 1 ");
			linevteupdate.Append("WHERE no_ligvte IN(");
			linevteupdate.Append("SELECT DISTINCT m.no_ligvte ");
			linevteupdate.Append("FROM modreg AS m ");
			linevteupdate.Append("LEFT JOIN reglement AS r ON(r.no_reglement = m.no_reglement) ");
			linevteupdate.AppendFormat("WHERE (r.flag & {0}) = {1}", 133693440, 1048576);
			linevteupdate.Append(")");

			SQLExecute(linevteupdate.ToString());

			Progress.Done++;

		}
	}
}
