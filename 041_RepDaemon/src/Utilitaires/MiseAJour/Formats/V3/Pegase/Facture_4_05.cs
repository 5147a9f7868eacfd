/*
 * Upgrades facture to version 4.0502 with a SQL script. When _RepDaemon.IsTLR is true, it also
 * fills each invoice's seller (vd_) and buyer (ac_) name and address columns from the linked
 * societe, magasin or client records. The seven id columns of every invoice are first read into
 * memory. One update is then built per invoice from the first non-zero source id, and the updates
 * are sent through replication Operations in batches.
 */
using System;
using System.Collections.Generic;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;
using norteRo.Metier.BaseSetup;
using norteRo.Metier;
using torbeZo;
using RepGestionBase.Replication;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Facture_4_05 : ConversionTable
    {
        protected override string Table
        {
            get { return "facture"; }
        }

        protected override decimal Version
        {
			get { return 4.0502m; }
        }

        protected override bool DoTransaction()
        {
			return false;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
			ExecuteSQLScript(ConversionTraitment, "V4.V4_05.Facture_4_05.sql");

			// When IsTLR is false, only the script runs and the step ends at 1 of 1.
			if(!_RepDaemon.IsTLR)
			{
				Progress.Done++;
				return;
			}

			Instructions Updates = new Instructions();
			// Env is passed to every batch Operation. GVCS gets its own CreateEnvironment result
			// and is used only to load the business records.
			RepEnvironment Env = _RepDaemon.CreateEnvironment();

			ContexteReplicateur GVCS = new ContexteReplicateur(ConversionTraitment, _RepDaemon.CreateEnvironment(), _SqlConnection);

			// Item1 to Item7 follow the SELECT column order: no_facture, no_societee, no_magasine,
			// no_familleclient, no_membre, no_societe, no_magasin.
			List<Tuple<long, long, long, long, long, long, long>> facts = new List<Tuple<long, long, long, long, long, long, long>>();

			SQLDirectReader DirectReader = new SQLDirectReader(_SqlConnection, "SELECT no_facture, no_societee, no_magasine, no_familleclient, no_membre, no_societe, no_magasin FROM facture");

			// The handler drains the reader with its own Read loop and reads every column with
			// GetInt64.
			DirectReader.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				while (SqlDataResult.DataReader.Read())
				{
					facts.Add(new Tuple<long, long, long, long, long, long, long>
						(SqlDataResult.DataReader.GetInt64(0),
						SqlDataResult.DataReader.GetInt64(1),
						SqlDataResult.DataReader.GetInt64(2),
						SqlDataResult.DataReader.GetInt64(3),
						SqlDataResult.DataReader.GetInt64(4),
						SqlDataResult.DataReader.GetInt64(5),
						SqlDataResult.DataReader.GetInt64(6)
					));
				}
			};

			// Every invoice row is in facts before the first update is built, so the read has
			// finished before any batch runs on _SqlConnection.
			DirectReader.Execute(ConversionTraitment);

			foreach (Tuple<long, long, long, long, long, long, long> fact in facts)
			{
				string noFacture = fact.Item1.ToString();
				string noSociete_e = fact.Item2.ToString();
				string noMagasin_e = fact.Item3.ToString();
				string noFamilleClient = fact.Item4.ToString();
				string noMembre = fact.Item5.ToString();
				string noSociete = fact.Item6.ToString();
				string noMagasin = fact.Item7.ToString();

				Fields f = new Fields();

				// Seller fields come from the societe in no_societee when it is non-zero. The
				// magasin in no_magasine is used only when no_societee is 0, and if both are 0 no
				// vd_ field is set.
				if (noSociete_e != "" && noSociete_e != "0")
				{
					MetierSociete emitingSociete = MetierSociete.LoadFromSocietes(GVCS, noSociete_e);

					f.Add(new Field("vd_nom", emitingSociete.GetSocietesNom()));
					f.Add(new Field("vd_adresse1", emitingSociete.GetSocietesAdresse1()));
					f.Add(new Field("vd_adresse2", emitingSociete.GetSocietesAdresse2()));
					f.Add(new Field("vd_adresse3", emitingSociete.GetSocietesAdresse3()));
					f.Add(new Field("vd_code_poste", emitingSociete.GetSocietesCodePostal()));
					f.Add(new Field("vd_ville", emitingSociete.GetSocietesVille()));
				}
				else if (noMagasin_e != "" && noMagasin_e != "0")
				{
					MetierMagasin magasin = MetierMagasin.LoadFromMagasin(GVCS, noMagasin_e, null, _RepDaemon.Licence, Parametre.Params.Set);

					f.Add(new Field("vd_nom", magasin.GetMagasinNom()));
					f.Add(new Field("vd_adresse1", magasin.GetMagasinAdresse1()));
					f.Add(new Field("vd_adresse2", magasin.GetMagasinAdresse2()));
					f.Add(new Field("vd_adresse3", magasin.GetMagasinAdresse3()));
					f.Add(new Field("vd_code_poste", magasin.GetMagasinCodePostal()));
					f.Add(new Field("vd_ville", magasin.GetMagasinVille()));
				}

				// Buyer fields follow a fixed priority: the family head from no_familleclient,
				// then the member, then the societe, then the magasin. Only the first non-zero id
				// is used; for example, famille 0, membre 12, societe 7 loads member 12 and
				// ignores societe 7.
				if (noFamilleClient != "" && noFamilleClient != "0")
				{	
					MetierClient chef = MetierClient.LoadChefFromFamille(GVCS, Convert.ToInt64(noFamilleClient), null);

					f.Add(new Field("ac_nom", chef.GetMembreFullName()));
					f.Add(new Field("ac_adresse1", chef.GetAdressesAdresse1()));
					f.Add(new Field("ac_adresse2", chef.GetAdressesAdresse2()));
					f.Add(new Field("ac_adresse3", chef.GetAdressesAdresse3()));
					f.Add(new Field("ac_code_poste", chef.GetAdressesCodePostal()));
					f.Add(new Field("ac_ville", chef.GetAdressesVille()));
				}

				else if(noMembre != "" && noMembre != "0")
				{
					MetierClient client = MetierClient.LoadFromClient(GVCS, Convert.ToInt64(noMembre), null);

					f.Add(new Field("ac_nom", client.GetMembreFullName()));
					f.Add(new Field("ac_adresse1", client.GetAdressesAdresse1()));
					f.Add(new Field("ac_adresse2", client.GetAdressesAdresse2()));
					f.Add(new Field("ac_adresse3", client.GetAdressesAdresse3()));
					f.Add(new Field("ac_code_poste", client.GetAdressesCodePostal()));
					f.Add(new Field("ac_ville", client.GetAdressesVille()));
				}

				else if (noSociete != "" && noSociete != "0")
				{
					MetierSociete Societe = MetierSociete.LoadFromSocietes(GVCS, noSociete);

					f.Add(new Field("ac_nom", Societe.GetSocietesNom()));
					f.Add(new Field("ac_adresse1", Societe.GetSocietesAdresse1()));
					f.Add(new Field("ac_adresse2", Societe.GetSocietesAdresse2()));
					f.Add(new Field("ac_adresse3", Societe.GetSocietesAdresse3()));
					f.Add(new Field("ac_code_poste", Societe.GetSocietesCodePostal()));
					f.Add(new Field("ac_ville", Societe.GetSocietesVille()));
				}

				else if (noMagasin != "" && noMagasin != "0")
				{
					MetierMagasin magasin2 = MetierMagasin.LoadFromMagasin(GVCS, noMagasin, null, _RepDaemon.Licence, Parametre.Params.Set);

					f.Add(new Field("ac_nom", magasin2.GetMagasinNom()));
					f.Add(new Field("ac_adresse1", magasin2.GetMagasinAdresse1()));
					f.Add(new Field("ac_adresse2", magasin2.GetMagasinAdresse2()));
					f.Add(new Field("ac_adresse3", magasin2.GetMagasinAdresse3()));
					f.Add(new Field("ac_code_poste", magasin2.GetMagasinCodePostal()));
					f.Add(new Field("ac_ville", magasin2.GetMagasinVille()));
				}

				// An update is queued for every invoice, even when f is empty because all six
				// source ids are 0.
				Updates.Add(new InstructionUpdate("facture", f, noFacture));

				// A batch is flushed once it holds 51 updates. With 120 invoices this gives
				// batches of 51 and 51 inside the loop, and the last 18 after it.
				if (Updates.Count > 50)
				{
					// Each batch is wrapped in a RepJob with WEB_STRUCTURE priority and run at
					// once before a fresh Instructions list is started.
					Operation verouAssemblage = new Operation(new RepJob(Updates) { Priority = RepCommon.Constantes.RepPriorities.WEB_STRUCTURE });
					verouAssemblage.TraitementOperation(ConversionTraitment, Env, _SqlConnection);
					Updates = new Instructions();
				}
			}

			// Sends the final partial batch. Nothing is sent here when the invoice count is zero
			// or an exact multiple of 51.
			if (Updates.Count > 0)
			{
				Operation verouAssemblage = new Operation(new RepJob(Updates) { Priority = RepCommon.Constantes.RepPriorities.WEB_STRUCTURE });
				verouAssemblage.TraitementOperation(ConversionTraitment, Env, _SqlConnection);
			}

			Progress.Done++;
		}
    }
}
