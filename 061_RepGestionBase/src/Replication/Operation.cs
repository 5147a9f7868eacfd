using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using LoadResources;
using NetworkLayer.Comm;
using RepCommon;
using RepCommon.Constantes;
using TemplateObjet;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Opération de réplication : its instructions are applied to the database in one transaction
    /// (a savepoint when the connection is already in one), and the operation records itself in
    /// the operations table, with the numbers the instructions were given, so that other
    /// replicators replay it the same way. If an instruction fails, nothing of the operation stays.
    /// </summary>
    public class Operation
    {
        /// <summary>
        /// Transaction d'un poste de travail : jobs kept until its COMMIT.
        /// </summary>
        private class PendingTransaction
        {
            public readonly bool UseTransaction;
            public readonly List<RepJob> Jobs = new List<RepJob>();

            public PendingTransaction(bool UseTransaction)
            {
                this.UseTransaction = UseTransaction;
            }
        }

        private static readonly ConcurrentDictionary<string, PendingTransaction> _Transactions = new ConcurrentDictionary<string, PendingTransaction>();

        /// <summary>
        /// Transactions begun (BeginTransaction) and not yet committed or rolled back: their
        /// operations are held back.
        /// </summary>
        public static int PendingTransactionsCount
        {
            get { return _Transactions.Count; }
        }
        private static readonly object _BlockSync = new object();
        private static readonly Dictionary<long, Thread> _Blocks = new Dictionary<long, Thread>();

        private readonly bool _NotRecorded;

        /// <summary>
        /// L'opération telle qu'elle est rangée et envoyée
        /// </summary>
        public RepJob Job { get; private set; }

        /// <summary>
        /// True: the database triggers do not fire for what the operation changes.
        /// </summary>
        public bool DisableTriggers;

        /// <summary>
        /// True when the operation had already been applied here, and was not applied again.
        /// </summary>
        public bool DejaTraitee { get; private set; }

        /// <summary>
        /// Numéros magiques déjà connus (those of the context's transaction)
        /// </summary>
        internal Dictionary<long, string> Magics;

        public Operation()
            : this(new RepJob())
        {
        }

        public Operation(RepJob Job)
        {
            this.Job = Job ?? new RepJob();
        }

        /// <summary>
        /// Opération de ce numéro ; the operation 0 is applied here only and is not recorded.
        /// </summary>
        public Operation(ulong OperationId)
            : this(new RepJob { Id = OperationId })
        {
            _NotRecorded = OperationId == 0;
        }

        public Instructions Instructions
        {
            get { return Job.Instructions; }
        }

        public RepPriorities Priority
        {
            get { return Job.Priority; }
            set { Job.Priority = value; }
        }

        public JobTypes JobType
        {
            get { return Job.JobType; }
            set { Job.JobType = value; }
        }

        /// <summary>
        /// Applique l'opération par le contexte (its connection, and the magic numbers of its
        /// transaction).
        /// </summary>
        public NoReturns TraitementOperation(ContexteMetier Contexte, string[] NoMagasins = null)
        {
            if (NoMagasins != null)
                Job.Magasins = NoMagasins;
            return Contexte.Apply(this);
        }

        public NoReturns TraitementOperation(ProgressTraitment tt, RepEnvironment Environment, DbConnection SqlConnection)
        {
            return TraitementOperation(tt, Environment, SqlConnection, RepJob.OperationWay.Local);
        }

        /// <summary>
        /// Applique l'opération et l'enregistre. An operation received from elsewhere keeps its
        /// number; one already applied here is not applied again (DejaTraitee), unless it is
        /// recorded in error or deferred.
        /// </summary>
        public NoReturns TraitementOperation(ProgressTraitment tt, RepEnvironment Environment, DbConnection SqlConnection, RepJob.OperationWay Way)
        {
            long nur = Environment == null ? 0 : Environment.NUR;
            WaitUnblocked(tt, nur);
            bool received = Way == RepJob.OperationWay.Received || Way == RepJob.OperationWay.Distance || Way == RepJob.OperationWay.In;
            if (received && Job.Id == 0)
                throw new LException("L'opération reçue n'a pas de numéro");

            using (ConnectionTransaction transaction = ConnectionTransaction.Begin(SqlConnection))
            {
                var execution = new OperationExecution(tt, SqlConnection, nur, Magics);
                try
                {
                    if (Job.Id != 0 && AlreadyApplied(execution))
                    {
                        DejaTraitee = true;
                        transaction.Commit();
                        return execution.Returns;
                    }
                    string triggers = null;
                    if (DisableTriggers)
                    {
                        triggers = Convert.ToString(execution.Scalar(new SqlText("SELECT current_setting('session_replication_role')")));
                        execution.Execute(new SqlText("SET LOCAL session_replication_role = replica"));
                    }
                    foreach (Instruction instruction in Job.Instructions)
                    {
                        tt?.CancelCheck();
                        instruction.Apply(execution);
                    }
                    if (triggers != null)
                    {
                        var restore = new SqlText("SELECT set_config('session_replication_role', ");
                        restore.Append(restore.Typed(triggers)).Append(", true)");
                        execution.Scalar(restore);
                    }
                    if (!_NotRecorded && !(Job.Instructions.Count > 0 && Job.Instructions.All(i => i.DNRAM)))
                    {
                        OperationFlag old = Job.F;
                        Job.F &= ~(OperationFlag.OF_ERROR | OperationFlag.DifferedOperations);
                        if (received)
                            Job.F |= OperationFlag.OPFlag_Received;
                        execution.OnUndo(() => Job.F = old);
                        Job.Record(execution, null);
                        execution.Returns.OpIds.Add(Job.Id);
                    }
                    transaction.Commit();
                    if (execution.Returns.OpIds.Count > 0)
                        Environment?.Daemon?.LocalReplicationMap?.Add(Job.Priority, Job.Id);
                    return execution.Returns;
                }
                catch
                {
                    try
                    {
                        transaction.Rollback();
                    }
                    finally
                    {
                        execution.Undo();
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// True when the operation is recorded here, neither in error nor deferred.
        /// </summary>
        private bool AlreadyApplied(OperationExecution Execution)
        {
            var sql = new SqlText("SELECT flag FROM operations WHERE op_id = ");
            sql.Append(sql.Typed(Job.Id));
            object flag = Execution.Scalar(sql);
            if (flag == null)
                return false;
            return ((OperationFlag)Convert.ToInt32(flag) & (OperationFlag.OF_ERROR | OperationFlag.DifferedOperations)) == 0;
        }

        #region Transactions des postes de travail

        /// <summary>
        /// Ouvre une transaction de poste de travail ; returns its name. Its jobs wait in memory
        /// until CommitTransaction, which applies them together (in one database transaction when
        /// UseTransaction is set).
        /// </summary>
        public static string BeginTransaction(RepEnvironment Environment, bool UseTransaction = true)
        {
            string name = Guid.NewGuid().ToString("N");
            _Transactions[name] = new PendingTransaction(UseTransaction);
            return name;
        }

        /// <summary>
        /// Ajoute un travail (RepJob en XML) à la transaction.
        /// </summary>
        public static NoReturns AddOperation(RepEnvironment Environment, string TransactionName, string JobXml)
        {
            PendingTransaction transaction = Find(TransactionName);
            RepJob job = RepJob.LoadFromXMLWithError(JobXml);
            job.NomDeTransation = "";
            lock (transaction)
                transaction.Jobs.Add(job);
            return new NoReturns();
        }

        public static NoReturns CommitTransaction(ProgressTraitment tt, RepEnvironment Environment, DbConnection SqlConnection, RepJob.OperationWay Way, string TransactionName, VNWSlot Slot = null)
        {
            PendingTransaction transaction;
            if (!_Transactions.TryRemove(TransactionName ?? "", out transaction))
                throw new LException("La transaction «{0}» n'existe pas", TransactionName);
            var result = new NoReturns();
            if (!transaction.UseTransaction)
            {
                foreach (RepJob job in transaction.Jobs)
                    result.Add(new Operation(job).TraitementOperation(tt, Environment, SqlConnection, Way));
                return result;
            }
            var magics = new Dictionary<long, string>();
            using (ConnectionTransaction scope = ConnectionTransaction.Begin(SqlConnection))
            {
                foreach (RepJob job in transaction.Jobs)
                    result.Add(new Operation(job) { Magics = magics }.TraitementOperation(tt, Environment, SqlConnection, Way));
                scope.Commit();
            }
            return result;
        }

        public static void RollBackTransaction(string TransactionName)
        {
            PendingTransaction transaction;
            if (!_Transactions.TryRemove(TransactionName ?? "", out transaction))
                throw new LException("La transaction «{0}» n'existe pas", TransactionName);
        }

        private static PendingTransaction Find(string TransactionName)
        {
            PendingTransaction transaction;
            if (!_Transactions.TryGetValue(TransactionName ?? "", out transaction))
                throw new LException("La transaction «{0}» n'existe pas", TransactionName);
            return transaction;
        }

        #endregion

        #region Blocage

        /// <summary>
        /// Bloque les opérations du service de ce NUR, sauf celles du fil donné, until DeblockAllOp.
        /// </summary>
        public static void BlockAllOpExceptThisThread(long NUR, Thread Thread)
        {
            lock (_BlockSync)
                _Blocks[NUR] = Thread;
        }

        public static void DeblockAllOp(long NUR)
        {
            lock (_BlockSync)
            {
                _Blocks.Remove(NUR);
                Monitor.PulseAll(_BlockSync);
            }
        }

        private static void WaitUnblocked(ProgressTraitment tt, long NUR)
        {
            lock (_BlockSync)
            {
                Thread thread;
                while (_Blocks.TryGetValue(NUR, out thread) && thread != Thread.CurrentThread)
                {
                    Monitor.Wait(_BlockSync, 500);
                    tt?.CancelCheck();
                }
            }
        }

        #endregion

        public override string ToString()
        {
            return Job.ToString();
        }
    }
}
