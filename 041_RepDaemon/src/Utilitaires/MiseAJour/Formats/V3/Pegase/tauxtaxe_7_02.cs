/*
 * Cleans tauxtaxe and then adds a unique index on (no_taxe, date), but only when the context
 * reports IsTLR. A first batch deletes rows with taux of 1 or more. A second batch deletes
 * duplicates and quarantined rows and then creates the index.
 */
using RepGestionBase;
using RepGestionBase.Replication;
using System;
using System.Collections.Generic;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class tauxtaxe_7_02 : ConversionTable
    {
        /// *********************************************
        protected override String Table
        {
            get { return "tauxtaxe"; }
        }

        /// *********************************************
        protected override decimal Version
        {
            get { return 7.02M; }
        }

        /// *********************************************
        protected override bool DoTransaction()
        {
            return false;
        }

        /// *********************************************
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ContexteReplicateur ctx = GetContexteMetier(ConversionTraitment);

            if (ctx.IsTLR)
            {
                // Rows with taux of 1 or more go in a batch of their own, sent before the
                // duplicate search runs.
                List<Int64> ids = ctx.SqlList<Int64>("SELECT no_tauxtaxe FROM tauxtaxe where taux >= 1");
                Instructions ins = new Instructions();
                foreach (var id in ids)
                    ins.Add(new InstructionDelete("tauxtaxe", id.ToString()));

                ctx.SendToReplicateur(ins);
                // ins is emptied so the second batch starts without the first batch's
                // instructions.
                ins.Clear();

                // For each duplicated (no_taxe, date) group, every row except the highest id is
                // removed.
                ids.AddRange(ctx.SqlList<Int64>("SELECT t.no_tauxtaxe FROM tauxtaxe t where t.quarantaine = 0 and exists (SELECT 1 FROM tauxtaxe t2 where t2.quarantaine = 0 and t2.no_taxe = t.no_taxe and t2.date = t.date and t2.no_tauxtaxe > t.no_tauxtaxe)"));
                // All quarantined rows are deleted, since the duplicate query above only compares
                // rows with quarantaine = 0.
                ids.AddRange(ctx.SqlList<Int64>("SELECT no_tauxtaxe FROM tauxtaxe where quarantaine = 1"));
                foreach (var id in ids)
                    ins.Add(new InstructionDelete("tauxtaxe", id.ToString()));
                // The index comes last in the same batch, after the deletes, so no two remaining
                // rows share a (no_taxe, date) pair when it is built.
                ins.Add(new InstSQL(@"CREATE UNIQUE INDEX k_taux_date
                        ON tauxtaxe USING btree
                        (no_taxe ASC NULLS LAST, date ASC NULLS LAST)"));
                ctx.SendToReplicateur(ins);
            }
        }
    }
}
