/*
 * On TLR databases, removes inventory data tied to quarantined inventories by sending mass-delete
 * replication jobs. Three kinds of rows are collected in turn: invarticle rows of quarantined
 * inventories or of state-3 inventories with zero qsr, qsb and qsi, then invcritmod rows of
 * quarantined inventories, then the quarantined invent rows. The ids are packed into
 * InstructionDeleteMasse batches of at most 2000 per table. Each batch becomes its own
 * local-replication job, and all jobs are sent inside one replicator transaction that is committed
 * at the end or rolled back on any error.
 */
using System;
using System.Collections.Generic;
using TemplateObjet;
using RepGestionBase;
using RepCommon;
using Constantes = RepCommon.Constantes;
using RepCommon.Constantes;
using RepGestionSQL;
using RepGestionBase.Replication;
using IOLicence;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4.V4_06
{
    public class ConvertInventaire_4_08 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "convertinventaire";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 4.08993M;
            }
        }

        /// <summary>
        /// Utilisation d'une transaction.
        /// </summary>
        /// <returns>true si utilisation d'une transaction.</returns>
        protected override bool DoTransaction()
        {
            // Reports that no transaction is needed for this conversion; the only transaction used
            // is the replicator one opened inside Conversion around the job sending.
            return false;
        }

        /// <summary>
        /// Conversion des inventaires en zone mise en quarantaine.
        /// </summary>
        /// <param name="ConversionTraitment"></param>
        /// <param name="Progress"></param>
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // One progress step, counted whether or not the database is TLR.
            Progress.Todo = 1;

            if (_RepDaemon.IsTLR)
            {
                ContexteReplicateur ctxr = new ContexteReplicateur(ConversionTraitment, _RepDaemon.CreateEnvironment(), _SqlConnection);
                // One buffer is shared by all four readers, so it is flushed before the reader of
                // the next table starts; otherwise ids of two tables would share one instruction.
                List<string> listRowids = new List<string>();
                RepGestionBase.Replication.Instructions instructions = new RepGestionBase.Replication.Instructions();
                ctxr.SQLReader("SELECT no_invarticle FROM invarticle LEFT JOIN invent USING(no_invent) WHERE quarantaine = 1",
                                (data) =>
                                {
                                    listRowids.Add(data.DataReader.GetInt64(0).ToString());
                                    // At 2000 ids the buffer becomes one instruction and is
                                    // emptied, so no batch holds more than 2000 ids.
                                    if (listRowids.Count >= 2000)
                                    {
                                        instructions.Add(new RepGestionBase.Replication.InstructionDeleteMasse("invarticle", listRowids));
                                        listRowids.Clear();
                                    }
                                });
                // Uses the same buffer as the previous reader with no flush in between, so a
                // partial batch left by that reader is completed here; an article that meets both
                // conditions is collected once by each query.
                ctxr.SQLReader("SELECT no_invarticle FROM invarticle LEFT JOIN invent USING(no_invent) WHERE qsr = 0 and qsb = 0 and qsi = 0 AND state = 3",
                                (data) =>
                                {
                                    listRowids.Add(data.DataReader.GetInt64(0).ToString());
                                    if (listRowids.Count >= 2000)
                                    {
                                        instructions.Add(new RepGestionBase.Replication.InstructionDeleteMasse("invarticle", listRowids));
                                        listRowids.Clear();
                                    }
                                });
                // Flushes what is left for invarticle: with 4500 ids the batches are 2000, 2000
                // and 500, and with no ids no instruction is added.
                if (listRowids.Count > 0)
                {
                    instructions.Add(new RepGestionBase.Replication.InstructionDeleteMasse("invarticle", listRowids));
                    listRowids.Clear();
                }

                ctxr.SQLReader("SELECT no_invcritmod FROM invcritmod LEFT JOIN invent USING(no_invent) WHERE quarantaine = 1",
                                (data) =>
                                {
                                    listRowids.Add(data.DataReader.GetInt64(0).ToString());
                                    if (listRowids.Count >= 2000)
                                    {
                                        instructions.Add(new RepGestionBase.Replication.InstructionDeleteMasse("invcritmod", listRowids));
                                        listRowids.Clear();
                                    }
                                });
                if (listRowids.Count > 0)
                {
                    instructions.Add(new RepGestionBase.Replication.InstructionDeleteMasse("invcritmod", listRowids));
                    listRowids.Clear();
                }

                // invent rows are queued last, after the invarticle and invcritmod rows of the
                // same inventories.
                ctxr.SQLReader("SELECT no_invent FROM invent WHERE quarantaine = 1",
                                (data) =>
                                {
                                    listRowids.Add(data.DataReader.GetInt64(0).ToString());
                                    if (listRowids.Count >= 2000)
                                    {
                                        instructions.Add(new RepGestionBase.Replication.InstructionDeleteMasse("invent", listRowids));
                                        listRowids.Clear();
                                    }
                                });
                if (listRowids.Count > 0)
                {
                    instructions.Add(new RepGestionBase.Replication.InstructionDeleteMasse("invent", listRowids));
                    listRowids.Clear();
                }

                // Jobs are sent only after every reader has finished, inside one replicator
                // transaction, so the catch block can roll them all back together.
                ctxr.Transaction(true);
                try
                {
                    foreach (Instruction instruction in instructions)
                    {
                        // Each instruction travels in its own job with the local-replication flag,
                        // job type and medium priority, so one job carries at most 2000 ids of a
                        // single table.
                        RepJob repFerme = new RepJob();
                        repFerme.F = OperationFlag.LOCALREPLICATION;
                        repFerme.Instructions.Add(instruction);
                        repFerme.JobType = Constantes.JobTypes.LocalReplication;
                        repFerme.Priority = Constantes.RepPriorities.ReplicationMoyenne;
                        ctxr.SendToReplicateur(repFerme);
                    }
                    ctxr.Commit();
                }
                catch
                {
                    // Any failure rolls back every job queued so far and is passed on to the
                    // caller.
                    ctxr.RollBack();
                    throw;
                }
            }
            // Reached only when sending succeeded or the database is not TLR; a failure leaves
            // Done unchanged.
            Progress.Done++;
        }

    }
}
