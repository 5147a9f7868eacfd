/*
 * Runs as a delayed, non-transactional conversion for dif.colis at version 5.09001, and only when
 * _RepDaemon.IsTLR holds. It reads ids with two queries, then sends InstructionDeleteMasse batches
 * to the replicator as low-priority MajReplique jobs. It issues no direct DELETE itself. One pass
 * targets colisgrille rows that have no critmod. The other removes extra colistaille rows that
 * repeat a (no_colisgrille, codetaille) pair.
 */
using System.Collections.Generic;
using RepCommon;
using Constantes = RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class colis_5_09 : ConversionTable
    {
        override protected string Table => "dif.colis";
        protected override decimal Version => 5.09001M;
        protected override bool DoTransaction() => false;
        public override bool DoDelayed() => true;

        /// <summary>
        /// The FULL JOIN on no_colisgrille with no_critmod null keeps colisgrille ids that match no
        /// critmod row; all ids are read before any batch is sent.
        /// </summary>
        private void SendColisGrilles(ContexteMetier contexteMetier)
        {
            var grilleids = new List<long>();
            contexteMetier.SQLReader(
                @"SELECT no_colisgrille FROM colisgrille FULL JOIN critmod USING(no_colisgrille) WHERE no_critmod is null",
                   (data) =>
                   {
                       grilleids.Add(data.DataReader.GetInt64(0));
                   });
            var instr = new List<string>();
            foreach (var id in grilleids)
            {
                instr.Add(id.ToString());
                // Sends a batch every 20 ids and starts a new list, so 45 ids go out as 20, 20,
                // then 5 from the check after the loop.
                if (instr.Count >= 20)
                {
                    var deleteMasse = new InstructionDeleteMasse("colisgrille", instr);
                    var instructions = new Instructions();
                    instructions.Add(deleteMasse);
                    contexteMetier.SendToReplicateur(instructions, Constantes.RepPriorities.Low, Constantes.JobTypes.MajReplique);
                    instr = new List<string>();
                }
            }

            // Flushes the last partial batch; with no matching ids nothing is sent.
            if (instr.Count > 0)
            {
                var deleteMasse = new InstructionDeleteMasse("colisgrille", instr);
                var instructions = new Instructions();
                instructions.Add(deleteMasse);
                contexteMetier.SendToReplicateur(instructions, Constantes.RepPriorities.Low, Constantes.JobTypes.MajReplique);
            }
        }

        private void SendColisTailles(ContexteMetier contexteMetier)
        {
            var taillesids = new List<long>();
            // Each group with more than one row yields every id as a bigint[] plus the smallest
            // id. The cast lets GetValue(0) be read as long[].
            contexteMetier.SQLReader(
                @"SELECT array_accum(no_colistaille)::bigint[], min(no_colistaille) FROM colistaille GROUP BY no_colisgrille, codetaille HAVING count(*) > 1",
                (data) =>
                {
                    var idmin = data.DataReader.GetInt64(1);
                    // The smallest id of each group is kept: for ids {7, 12, 30}, 12 and 30 are
                    // queued for deletion.
                    foreach (var id in (long[])data.DataReader.GetValue(0))
                    {
                        if (id != idmin)
                        {
                            taillesids.Add(id);
                        }
                    }
                });
            var instr = new List<string>();
            foreach (var id in taillesids)
            {
                instr.Add(id.ToString());
                // Batches here hold up to 1000 ids, with the remainder sent after the loop.
                if (instr.Count >= 1000)
                {
                    var deleteMasse = new InstructionDeleteMasse("colistaille", instr);
                    var instructions = new Instructions();
                    instructions.Add(deleteMasse);
                    contexteMetier.SendToReplicateur(instructions, Constantes.RepPriorities.Low, Constantes.JobTypes.MajReplique);
                    instr = new List<string>();
                }
            }

            if (instr.Count > 0)
            {
                var deleteMasse = new InstructionDeleteMasse("colistaille", instr);
                var instructions = new Instructions();
                instructions.Add(deleteMasse);
                contexteMetier.SendToReplicateur(instructions, Constantes.RepPriorities.Low, Constantes.JobTypes.MajReplique);
            }
        }

        override protected void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // When IsTLR is false the step still counts its one progress unit but sends nothing.
            if (_RepDaemon.IsTLR)
            {
                var contexteMetier = GetContexteMetier(ConversionTraitment);
                // Suppression des colisgrilles sans critmod
                SendColisGrilles(contexteMetier);
                // Suppression des redoublons de colistailles
                SendColisTailles(contexteMetier);
            }
        }
    }
}
