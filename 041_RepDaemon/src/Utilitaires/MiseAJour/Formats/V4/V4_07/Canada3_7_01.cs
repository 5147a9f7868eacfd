using System;
using System.Data;
using System.Data.SqlClient;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4.V4_07
{
	/// <summary>
	/// Adds the federal and provincial store codes and moves the cash adjustment payment to id
	/// 589824.
	/// </summary>
	public class Canada3_7_01 : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "canada";
			}
		}

		protected override decimal Version
		{
			get
			{
				// 7.0131 sorts after Canada_7_01 (7.0100) and Canada2_7_01 (7.0102), so this step
				// runs after them.
				return (decimal)7.0131m;
			}
		}

		protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
		{
		}

		protected override bool DoTransaction()
		{
			return false; //Pour ne pas commencer de transaction (par défaut, true)
		}

		protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
		{
			Progress.Todo = 1;

			// The columns are created on every database, while the data changes below are made
			// only at head office and replicated.
			this.SQLCreateColumn("magasin", "codefederal", "character varying(50)", "", true, true);
			this.SQLCreateColumn("magasin", "codeprovinciale", "character varying(50)", "", true, true);

			RepGestionBase.ContexteMetier lContexteMetier = this.GetContexteMetier(ConversionTraitment);
			// Only head office sends instructions, and the stores receive them through the
			// replicator.
			if (lContexteMetier.IsTLR) {

				RepGestionBase.Replication.Instructions lInstructions = new RepGestionBase.Replication.Instructions();

				//Correction du premier id (Correction de bug),
				//On enlève le paiement ajustementespèce;Ajustement espèce à 589824 + 9999
				lInstructions.Add(new RepGestionBase.Replication.InstSQL("UPDATE reglement SET no_reglement = 589824 + 9999 where no_reglement = 589824"));
				//Ajout de ajustementespèce;Ajustement espèce;Fermeture de caisse;espèce... à 589824
				lInstructions.Add(new RepGestionBase.Replication.InstSQL("INSERT INTO reglement VALUES(589824, null, 'aes', 'ajustement espèce', 'ajust espèce', 4  + 2048 + 1024, false, 0)"));
				// The instructions are sent as one batch, so the stores apply them in the same
				// order.
				lInstructions.Add(new RepGestionBase.Replication.InsRevReglement(new RepGestionBase.Replication.Field("no_reglement", 589824)));

				//Il faut envoyer ces conversions vers le réplicateur
				lContexteMetier.SendToReplicateur(
					lInstructions,
					RepCommon.Constantes.RepPriorities.High,
					RepCommon.Constantes.JobTypes.Export
				);
			}
			Progress.Done++;
		}
	}
}
