/*
 * Creates groupe_profils and its composition table at version 2.0203 from the embedded
 * GroupeProfils script, with DoTransaction returning true.
 */
using System;
using ICSharpCode.SharpZipLib.Zip;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepClient;
using RepGestionBase;

using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
	class GroupeProfils_2_02 : ConversionTable
	{
		protected override string Table { get { return "groupe_profils"; } }

		protected override decimal Version { get { return (decimal)2.0203; } }

		protected override bool DoTransaction()
		{
			return true;
		}

		/// <summary>
		/// Drops groupe_profils_composition first and groupe_profils second, each through
		/// SQLExecuteCleanUp with the cleanup progress object.
		/// </summary>
		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
			SQLExecuteCleanUp(CleanUpTraitment, "drop table groupe_profils_composition");
			SQLExecuteCleanUp(CleanUpTraitment, "drop table groupe_profils");
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			ExecuteSQLScript(ConversionTraitment, "V2.V2_2.GroupeProfils.sql", true);
			Progress.Done++;
		}
	}
}
