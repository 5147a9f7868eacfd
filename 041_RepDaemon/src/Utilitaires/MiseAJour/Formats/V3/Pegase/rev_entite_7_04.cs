/*
 * Version 7.04020 of "rev_entite" adds a codefsoc column to rev_entite, societe and facture, makes
 * it non-null and rebuilds facture's unique index around it, and adds rev_entite.date_exercice and
 * magasin.siret. When ctx.IsTLR holds, it then sends replication instructions that number each
 * societe's codefsoc and insert rev_entite entries for each magasin and each societe.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;
using RepGestionBase.Replication;
using RepCommon;
using Constantes = RepCommon.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class rev_entite_7_04 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "rev_entite";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 7.04020M;
            }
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
            SQLCreateColumn("rev_entite", "codefsoc", "VARCHAR(5)", "", false, true);
            SQLCreateColumn("societe", "codefsoc", "VARCHAR(5)", "", false, true);
            SQLCreateColumn("facture", "codefsoc", "VARCHAR(5)", "", false, true);
            // Nulls are replaced by '' before SET NOT NULL so that statement does not fail on
            // existing rows.
            SQLExecute("UPDATE facture set codefsoc = '' where  codefsoc is null");
            SQLExecute("UPDATE societe set codefsoc = '' where  codefsoc is null");
            SQLExecute("UPDATE rev_entite set codefsoc = '' where  codefsoc is null");
            SQLExecuteNoError("ALTER TABLE facture ALTER COLUMN codefsoc SET NOT NULL;");
            SQLExecuteNoError("ALTER TABLE societe ALTER COLUMN codefsoc SET NOT NULL;");
            SQLExecuteNoError("ALTER TABLE rev_entite ALTER COLUMN codefsoc SET NOT NULL;");
            // The old index gives way to a unique one over (codefsoc, annee, codefacture), so two
            // factures may share annee and codefacture when their codefsoc differs.
            SQLExecuteNoError("DROP INDEX k_anneecode;");
            SQLExecuteNoError("CREATE UNIQUE INDEX k_soc_anneecode ON public.facture USING btree (codefsoc, annee, codefacture);");
            SQLCreateColumn("rev_entite", "date_exercice", "date", null, false, true);
            SQLCreateColumn("magasin", "siret", "character varying(20)", "", true, true);
            // The schema is reloaded after the column changes and before the context reads societe
            // and magasin.
            _RepDaemon.SqlPool.ReloadSchema(_SqlConnection);

			ContexteReplicateur ctx = GetContexteMetier(ConversionTraitment);
			if (ctx.IsTLR)
			{
				Instructions instructions = new Instructions();
				{
					{
						// cpt is captured by the reader callback and incremented once per societe
						// in no_societe order, formatted with "0#": 1 gives "F01", 12 gives "F12",
						// 100 gives "F100".
						int cpt = 0;
						ctx.SQLReader("SELECT no_societe FROM societe order BY no_societe", delegate (SQLReaderResult data)
						{
							instructions.Add(new InsUpdateMagic("societe", new Field[1]
							{
								new Field("codefsoc", $"F{++cpt:0#}")
							}, data.DataReader.GetInt64(0)));
						});
					}

					// Each magasin and then each societe adds one InsRevEntite keyed by its own
					// id; these two reads have no ORDER BY.
					ctx.SQLReader("SELECT no_magasin FROM magasin", delegate (SQLReaderResult data)
					{
						instructions.Add(new InsRevEntite(new Field("no_magasin", data.DataReader.GetInt64(0))));
					});

					ctx.SQLReader("SELECT no_societe FROM societe", delegate (SQLReaderResult data)
					{
						instructions.Add(new InsRevEntite(new Field("no_societe", data.DataReader.GetInt64(0))));
					});

					// All instructions, the codefsoc updates first, go out in one
					// SendToReplicateur call with 200, normal priority and the batch job type.
					ctx.SendToReplicateur(200, instructions, Constantes.RepPriorities.Normal, Constantes.JobTypes.Batch);
				}
			}


        }
    }
}
