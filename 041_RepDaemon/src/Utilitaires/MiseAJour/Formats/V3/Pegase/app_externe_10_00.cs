/*
 * On an IsTLR context, scans app_access options and queues an UPDATE for every row whose JSON
 * fails to deserialize, sending all updates to the replicator in one call.
 */
using Newtonsoft.Json;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using System.Collections.Generic;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class app_externe_10_00 : ConversionTable
	{
		protected override string Table
		{
			get { return "app_externe"; }
		}

		protected override decimal Version => 10.003m;

		protected override bool DoTransaction()
		{
			return false;
		}

		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			ContexteReplicateur contexte = GetContexteMetier(ConversionTraitment);
			Instructions instructions = new Instructions();

			if (contexte.IsTLR)
			{
				contexte.SQLReader("SELECT no_app_access, options " +
					" FROM app_access ", (SQLReaderResult data) =>
				{
					string value = data.DataReader.GetString(1);

					try
					{
						// Deserialization only tests the value; the result is discarded and rows
						// that parse are left as they are.
						JsonConvert.DeserializeObject(value, typeof(Dictionary<string, RepCommon.IAppConfig>), new JsonSerializerSettings
						{
							TypeNameHandling = TypeNameHandling.All
						});
					}
					catch
					{
						// Swaps the System.Object type name for RepCommon.IAppConfig, and the next
						// line doubles single quotes so the value fits in a SQL string literal.
						value = value.Replace("[System.Object, mscorlib]", "[RepCommon.IAppConfig, RepCommon]");

						InstSQL instSQL = new InstSQL(
							"UPDATE app_access set options = '" + value.Replace("'", "''") + "' WHERE no_app_access = " + data.DataReader.GetString(0));

						instructions.Add(instSQL);
					}
				});

				// Sent once after the reader finishes, even if no row needed an update.
				contexte.SendToReplicateur(instructions);
			}
		}
	}
}
