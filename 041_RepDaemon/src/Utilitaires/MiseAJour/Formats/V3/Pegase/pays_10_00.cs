/*
 * Adds a ue flag to pays, sets it for a fixed list of country keys, runs the SMS script and, on an
 * IsTLR context, updates one country's phone formats and recomputes patterns for all countries.
 */
using System.Linq;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;
using norroZo;
using RepClient;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class pays_10_00 : ConversionTable
	{
		protected override string Table
		{
			get { return "pays"; }
		}

		protected override decimal Version
		{
			get { return 10.04m; }
		}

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

			SQLCreateColumn(Table, "ue", "boolean", "false", true, true);
			// Any country not in this list keeps whatever ue value it had; nothing later in this
			// step changes the flag.
			SQLExecute("UPDATE pays SET ue = true WHERE no_pays IN(81920,212992,327680,507904,802816,933888,966656,1064960,1081344,1933312,1949696,2031616,2179072,2244608,2293760,2473984,2555904,2572288,2686976,3129344,3178496,3194880,3244032,3260416,3538944,3555328,3620864)");

			ExecuteSQLScript(ConversionTraitment, "V8.V8_06.SMS_8_06.sql", true);


			ContexteReplicateur contexte = GetContexteMetier(ConversionTraitment);

			// Mise à jour du prefixe téléphone pour la belgique sur TLR
			if (contexte.IsTLR)
			{
				contexte.SendToReplicateur(new RepGestionBase.Replication.InstSQL("UPDATE pays SET phone_prefix = '+32', formattel = '+32 ? CC CC CC CC', formattelmobile = '+32 4[5|6|7|8|9]C CC CC CC'  WHERE no_pays = 327680;"));
				// Loops over every pays row, not only the one updated above; a failing Sauvegarde
				// is swallowed so the remaining countries still get saved.
				foreach (long pays in contexte.SqlList<long>("select no_pays from pays"))
				{
					MetierPays metierPays = MetierPays.LoadFromPays(contexte, pays);
					metierPays.CalCulRegEx();
					try
					{
						metierPays.Sauvegarde(contexte);
					}
					catch { }
						
				}
			}
		}
	}
}
