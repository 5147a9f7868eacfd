/*
 * Prepares pays and tauxtaxe for a second tax and, on TLR databases, loads Canadian reference
 * data. Every database first has pays row 4096000 moved aside, index k_tauxtaxe_date dropped and
 * the columns nomtaxe1, nomtaxe2 and taux2 added. The pool schema is then reloaded on the
 * context's connection. TLR databases next send replicated inserts for two pays rows and updates
 * giving thirteen pays numbers phone patterns and tax names. Finally they add all thirteen
 * numbers, with their rates, to every tax group and save each group. The columns must exist before
 * the updates that write nomtaxe1 and nomtaxe2.
 */
using System;
using System.Collections.Generic;
using TemplateObjet;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;
using norteRo.Metier.BaseSetup;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4.V4_07
{
	public class Canada_7_01 : ConversionTable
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
				return (decimal)7.0100m;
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

			//Correction du bug numéro 4096000
			this.SQLExecuteNoError("UPDATE pays SET no_pays = 4096000 + 9999 where no_pays = 4096000");
			this.SQLExecuteNoError("DROP INDEX k_tauxtaxe_date");

			// 'TVA' is the value passed as the default for nomtaxe1, while nomtaxe2 gets an empty
			// string and taux2 gets "0".
			this.SQLCreateColumn("pays", "nomtaxe1", "character varying(50)", "TVA", true, true);
			this.SQLCreateColumn("pays", "nomtaxe2", "character varying(50)", "", true, true);
			this.SQLCreateColumn("tauxtaxe", "taux2", "numeric(8,5)", "0", true, true);

			RepGestionBase.ContexteReplicateur lContexteMetier = this.GetContexteMetier(ConversionTraitment);
			this._RepDaemon.SqlPool.ReloadSchema(lContexteMetier.SqlConnection); //Recharger le schéma, car on vient de rajouter des colonnes dans la table pays
			// Only TLR databases send reference data; each SendToReplicateur call passes High
			// priority and the Export job type.
			if (lContexteMetier.IsTLR) {

				//CANADA
				lContexteMetier.SendToReplicateur(new RepGestionBase.Replication.InsInsertMagic(
					"pays",
					new RepGestionBase.Replication.Field[] {
						new RepGestionBase.Replication.MagicField("no_pays", 4096000L),
						new RepGestionBase.Replication.Field("pays", "canada"),
						new RepGestionBase.Replication.Field("province", "nunavut"),
						new RepGestionBase.Replication.Field("codeiso", "en-CA"),
						new RepGestionBase.Replication.Field("iso_3166n1", "127"),
						new RepGestionBase.Replication.Field("iso_3166a2", "ca"),
						new RepGestionBase.Replication.Field("iso_3166a3", "can")
					}
				), RepCommon.Constantes.RepPriorities.High, RepCommon.Constantes.JobTypes.Export);
				// Same fields as the row above except the province and the number 4112384, which
				// also joins the thirteen-number lists below.
				lContexteMetier.SendToReplicateur(new RepGestionBase.Replication.InsInsertMagic(
					"pays",
					new RepGestionBase.Replication.Field[] {
						new RepGestionBase.Replication.MagicField("no_pays", 4112384L),
						new RepGestionBase.Replication.Field("pays", "canada"),
						new RepGestionBase.Replication.Field("province", "territoires du nord-ouest"),
						new RepGestionBase.Replication.Field("codeiso", "en-CA"),
						new RepGestionBase.Replication.Field("iso_3166n1", "127"),
						new RepGestionBase.Replication.Field("iso_3166a2", "ca"),
						new RepGestionBase.Replication.Field("iso_3166a3", "can")
					}
				), RepCommon.Constantes.RepPriorities.High, RepCommon.Constantes.JobTypes.Export);

				// Thirteen pays numbers: eleven existing ones plus the two inserted above; the
				// loop gives each of them the same four phone patterns and the +1 prefix.
				List<long> lMagicList = new List<long>();

				lMagicList.Add(589824);
				lMagicList.Add(638976);
				lMagicList.Add(655360);
				lMagicList.Add(720896);
				lMagicList.Add(704512);
				lMagicList.Add(688128);
				lMagicList.Add(606208);
				lMagicList.Add(671744);
				lMagicList.Add(573440);
				lMagicList.Add(737280);
				lMagicList.Add(622592);
				lMagicList.Add(4096000);
				lMagicList.Add(4112384);

				foreach (long lMagic in lMagicList) {
					// The pattern takes exactly ten digits, optionally preceded by +1 or 011. For
					// example, '+10123456789' and '0123456789' match, but '10123456789' does not,
					// because the empty alternative then leaves eleven digits.
					lContexteMetier.SendToReplicateur(new RepGestionBase.Replication.InsUpdateMagic(
						"pays",
						new RepGestionBase.Replication.Field[] {
							new RepGestionBase.Replication.Field("regextel1", "^((|\\+1|011)[0-9]{10})$"),
							new RepGestionBase.Replication.Field("regextel2", "^((|\\+1|011)[0-9]{10})$"),
							new RepGestionBase.Replication.Field("regexatel1", "^((|\\+1|011)[0-9]{10})$"),
							new RepGestionBase.Replication.Field("regexafax", "^((|\\+1|011)[0-9]{10})$"),
							new RepGestionBase.Replication.Field("phone_prefix", "+1")
						},
						lMagic
					), RepCommon.Constantes.RepPriorities.High, RepCommon.Constantes.JobTypes.Export);
				}

				// The four lists that follow split the same thirteen numbers into naming groups, 4
				// + 3 + 5 + 1 = 13, so each number gets exactly one nomtaxe1/nomtaxe2 pair.
				lMagicList.Clear();
				lMagicList.Add(573440);
				lMagicList.Add(737280);
				lMagicList.Add(4112384);
				lMagicList.Add(4096000);
				foreach (long lMagic in lMagicList) {
					lContexteMetier.SendToReplicateur(new RepGestionBase.Replication.InsUpdateMagic(
						"pays",
						new RepGestionBase.Replication.Field[] {
							new RepGestionBase.Replication.Field("nomtaxe1", "TPS"),
							new RepGestionBase.Replication.Field("nomtaxe2", "")
						},
						lMagic
					), RepCommon.Constantes.RepPriorities.High, RepCommon.Constantes.JobTypes.Export);

				}

				lMagicList.Clear();
				lMagicList.Add(589824);
				lMagicList.Add(622592);
				lMagicList.Add(704512);
				foreach (long lMagic in lMagicList) {
					lContexteMetier.SendToReplicateur(new RepGestionBase.Replication.InsUpdateMagic(
						"pays",
						new RepGestionBase.Replication.Field[] {
							new RepGestionBase.Replication.Field("nomtaxe1", "TPS"),
							new RepGestionBase.Replication.Field("nomtaxe2", "TVP")
						},
						lMagic
					), RepCommon.Constantes.RepPriorities.High, RepCommon.Constantes.JobTypes.Export);

				}

				lMagicList.Clear();
				lMagicList.Add(638976);
				lMagicList.Add(720896);
				lMagicList.Add(655360);
				lMagicList.Add(671744);
				lMagicList.Add(606208);
				foreach (long lMagic in lMagicList) {
					lContexteMetier.SendToReplicateur(new RepGestionBase.Replication.InsUpdateMagic(
						"pays",
						new RepGestionBase.Replication.Field[] {
							new RepGestionBase.Replication.Field("nomtaxe1", "TVH"),
							new RepGestionBase.Replication.Field("nomtaxe2", "")
						},
						lMagic
					), RepCommon.Constantes.RepPriorities.High, RepCommon.Constantes.JobTypes.Export);

				}

				lMagicList.Clear();
				lMagicList.Add(688128);
				foreach (long lMagic in lMagicList) {
					lContexteMetier.SendToReplicateur(new RepGestionBase.Replication.InsUpdateMagic(
						"pays",
						new RepGestionBase.Replication.Field[] {
							new RepGestionBase.Replication.Field("nomtaxe1", "TPS"),
							new RepGestionBase.Replication.Field("nomtaxe2", "TVQ")
						},
						lMagic
					), RepCommon.Constantes.RepPriorities.High, RepCommon.Constantes.JobTypes.Export);

				}

				//Créer les nouveaux groupes de taxes
				foreach (long lMagicG in lContexteMetier.SqlList<long>("SELECT no_groupe_taxe FROM groupe_taxe")) {
					// Runs once per groupe_taxe row, loading the group by its number turned into a
					// string; with an empty table no rates are added at all.
					MetierGroupeTaxe lMetierGroupeTaxe = MetierGroupeTaxe.LoadFromGroupeTaxe(lContexteMetier, lMagicG.ToString());

					// Rates are decimal fractions, as in (decimal)5 / 100 = 0.05; the four
					// TPS-only numbers get 0.05 and 0.
					lMetierGroupeTaxe.AddPays(lContexteMetier, 573440, (decimal)5 / 100, 0);
					lMetierGroupeTaxe.AddPays(lContexteMetier, 737280, (decimal)5 / 100, 0);
					lMetierGroupeTaxe.AddPays(lContexteMetier, 4112384, (decimal)5 / 100, 0);
					lMetierGroupeTaxe.AddPays(lContexteMetier, 4096000, (decimal)5 / 100, 0);

					// The TPS plus TVP numbers get 0.05 with 0.07, 0.08 or 0.06.
					lMetierGroupeTaxe.AddPays(lContexteMetier, 589824, (decimal)5 / 100, (decimal)7 / 100);
					lMetierGroupeTaxe.AddPays(lContexteMetier, 622592, (decimal)5 / 100, (decimal)8 / 100);
					lMetierGroupeTaxe.AddPays(lContexteMetier, 704512, (decimal)5 / 100, (decimal)6 / 100);

					// The TVH numbers get one rate, 0.15, except 671744 at 0.13, and no second
					// rate.
					lMetierGroupeTaxe.AddPays(lContexteMetier, 638976, (decimal)15 / 100, 0);
					lMetierGroupeTaxe.AddPays(lContexteMetier, 720896, (decimal)15 / 100, 0);
					lMetierGroupeTaxe.AddPays(lContexteMetier, 655360, (decimal)15 / 100, 0);
					lMetierGroupeTaxe.AddPays(lContexteMetier, 671744, (decimal)13 / 100, 0);
					lMetierGroupeTaxe.AddPays(lContexteMetier, 606208, (decimal)15 / 100, 0);

					// The TPS plus TVQ number gets (decimal)9975 / 100000 = 0.09975, which decimal
					// division holds exactly.
					lMetierGroupeTaxe.AddPays(lContexteMetier, 688128, (decimal)5 / 100, (decimal)9975 / 100000);


					// Each group is saved on its own once all thirteen AddPays calls have been
					// made for it.
					lMetierGroupeTaxe.Sauvegarde(lContexteMetier);
				}
			}

			// Counted only after the TLR work, so an exception in any send or save leaves the step
			// unfinished.
			Progress.Done++;
		}
	}
}
