/*
 * Upgrades code_postal to version 2.0205 by adding lat, lng and no_pays, setting no_pays on every
 * row to the store's country, and then making it a NOT NULL foreign key to pays. On the master
 * replicator only, it also loads the embedded city CSV and sends its rows, in batches, as
 * insert-or-update replication instructions. The reader's callback writes into the local no_pays,
 * so the reader must run before the UPDATE that uses that value.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepClient;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
	class Code_Postal_2_02 : ConversionTable
	{
		protected override string Table { get { return "code_postal"; } }
		protected override decimal Version { get { return new decimal(2.0205); } }

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			string no_pays = "1949696"; //code pays France, par défaut, si on n'arrive pas à trouver le pays du magasin

			// 1 - MAJ Structure table
			SQLCreateColumn("code_postal", "lat", "DECIMAL(13,8)", "0", true, true);
			SQLCreateColumn("code_postal", "lng", "DECIMAL(13,8)", "0", true, true);
			SQLCreateColumn("code_postal", "no_pays", "bigint", null, false, true);

			// If the query returns no row, the callback reads nothing and the France default above
			// stays in no_pays.
			RepGestionSQL.SQLDirectReader reader = new RepGestionSQL.SQLDirectReader(_SqlConnection, "SELECT no_pays FROM magasin WHERE no_magasin = 16384");
			reader.DatasTraitment += (RepGestionSQL.SQLDirectReader Reader, RepGestionSQL.SQLReaderResult SqlDataResult) =>
			{
				if (SqlDataResult.DataReader.Read())
				{
					no_pays = SqlDataResult.DataReader.GetString(0);
				}
			};
			reader.Execute(ConversionTraitment);

			// This must run before the two ALTERs that follow. Setting NOT NULL would fail while
			// any row still has a null no_pays, and the foreign key needs every value to exist in
			// pays.
			SQLExecuteNoError("UPDATE code_postal SET no_pays = " + no_pays);
			SQLExecuteNoError("ALTER TABLE code_postal ADD CONSTRAINT code_postal_no_pays_fkey FOREIGN KEY (no_pays) REFERENCES pays (no_pays)");
			SQLExecuteNoError("ALTER TABLE code_postal ALTER COLUMN no_pays SET NOT NULL");

			if (_RepDaemon.Config.IsMasterRep)
			{
				var sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts.V2.V2_2.Villes_2_02.csv"), Encoding.UTF8);
				// The first line read is thrown away, so the CSV's first row is never inserted and
				// the loop starts at the second line.
				string line = sr.ReadLine();
				line = sr.ReadLine();

				RepGestionBase.Replication.Instructions inserts = new RepGestionBase.Replication.Instructions();

				while (line != null)
				{
					// Each line needs at least nine semicolon-separated fields. Quotes are trimmed
					// only from the first five fields. lat and lng are parsed with the invariant
					// culture, so they need a dot as decimal separator.
					string[] data = line.Split(new char[] { ';' });
					// Insertion des données
					var fields = new RepGestionBase.Replication.Fields();
					fields.Add(new RepGestionBase.Replication.Field("code_poste", data[0].Trim(new char[] { '"' })));
					fields.Add(new RepGestionBase.Replication.Field("ville", data[1].Trim(new char[] { '"' })));
					fields.Add(new RepGestionBase.Replication.Field("bureau", data[2].Trim(new char[] { '"' })));
					fields.Add(new RepGestionBase.Replication.Field("lieudit", data[3].Trim(new char[] { '"' })));
					fields.Add(new RepGestionBase.Replication.Field("flag", data[4].Trim(new char[] { '"' })));
					fields.Add(new RepGestionBase.Replication.Field("quarantaine", data[5]));
					fields.Add(new RepGestionBase.Replication.Field("lat", Convert.ToDecimal(data[6], CultureInfo.InvariantCulture)));
					fields.Add(new RepGestionBase.Replication.Field("lng", Convert.ToDecimal(data[7], CultureInfo.InvariantCulture)));
					fields.Add(new RepGestionBase.Replication.Field("no_pays", data[8]));
					inserts.Add(new RepGestionBase.Replication.InstInsToUpdate("code_postal", fields));
					line = sr.ReadLine();
				}

				while (inserts.Count > 0)
				{
					var ope = new RepGestionBase.Replication.Operation();

					// i runs from 0 to 50 inclusive, so each operation carries up to 51
					// instructions; for example, 120 rows become batches of 51, 51 and 18.
					for (int i = 0; i <= 50; i++)
					{
						if (inserts.Count == 0)
							break;
						ope.Instructions.Add(inserts[0]);
						inserts.RemoveAt(0);
					}

					ope.TraitementOperation(ConversionTraitment, _RepDaemon.CreateEnvironment(), _SqlConnection);
				}
			}

			Progress.Done++;
		}
	}
}
