/*
 * Background scheduler that loads this replicator's CRON plans from the crontab table, keeps them
 * sorted by next run, and starts the due ones along with manual requests queued by PlanExecuteNow.
 * On each tick, RunAsync reloads the plan while the invalidation counter is ahead of the loaded
 * one, drains the manual queue, then collects the due tasks. The lock on _LaunchedTasks also
 * guards _TaskInfos and _SortedTasks. Each due task is rebuilt from its database row and handed,
 * unawaited, to RunTask, which limits concurrency per task type and globally, runs the task on its
 * own thread and reschedules it afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IOLicence;
using logger;
using LoadResources;
using NetworkLayer.Comm;
using norroZo.Utilitaire;
using RepCommon.Utilitaires;
using RepDaemon.Threads;
using RepGestionBase;
using RepGestionSQL.AutoSql;
using TemplateObjet;
using TemplateObjet.API;

namespace RepDaemon.Utilitaires
{
    public class RepCronTab : BackgroundService
    {
        protected override int Tick { get { return 60; } }

        /// <summary>
        /// InvalidateCronTab bumps _FlushConf, and _FlushedConf records the value seen when the
        /// last reload began; starting them at 1 and 0 forces a load on the first pass.
        /// </summary>
        private int _FlushConf = 1;
        private int _FlushedConf = 0;
        private Dictionary<string, TaskInfo> _TaskInfos = new Dictionary<string, TaskInfo>();
        private List<TaskInfo> _SortedTasks = new List<TaskInfo>();
        /// <summary>
        /// A concurrent queue lets PlanExecuteNow enqueue without a lock while RunAsync drains it.
        /// </summary>
        private readonly ConcurrentQueue<CronTache> _ManualTasks = new ConcurrentQueue<CronTache>();
        /// <summary>
        /// Tasks currently running; its lock is also taken for every swap or edit of _TaskInfos and
        /// _SortedTasks.
        /// </summary>
        private readonly List<CronTache> _LaunchedTasks = new List<CronTache>();
        private const int ConcurrentTasksMax = 4;
        /// <summary>
        /// Global cap: at most ConcurrentTasksMax (4) tasks of any type run at the same time.
        /// </summary>
        private readonly SemaphoreSlim _ConcurrentTasks = new SemaphoreSlim(ConcurrentTasksMax);
        /// <summary>
        /// One semaphore per task type, sized from the RunLimit of whichever task of that type
        /// first reaches GetOrAdd.
        /// </summary>
        private readonly ConcurrentDictionary<Type, SemaphoreSlim> _Locks = new ConcurrentDictionary<Type, SemaphoreSlim>();

        public RepCronTab(RepDaemon service) : base(service, "crontab")
        {
        }

        public override string ToString()
        {
            return "Planificateur de tâches";
        }

        public List<CronTache> GetCurrentTasks()
        {
            // Returns a copy, so callers can enumerate it while tasks are added or removed.
            lock (_LaunchedTasks)
                return new List<CronTache>(_LaunchedTasks);
        }

        public void InvalidateCronTab()
        {
            // Only marks the loaded plan as stale and wakes the service; the reload itself happens
            // on the next RunAsync pass.
            ++_FlushConf;
            SignalJob();
        }

        private async Task _ReloadConfAsync(ProgressTraitment tt)
        {
            // Captured before querying, so an invalidation during the load leaves _FlushConf ahead
            // and the loop in RunAsync reloads again.
            int flushedConf = _FlushConf;
            // Without a replicator number nothing is queried, yet _FlushedConf is still updated
            // below, so RunAsync does not keep looping.
            if (Service.Env.NoReplicateur != null && Service.Env.NoReplicateur != "")
            {
                using (tt.Doing("Chargement des tâches CRON"))
                {
                    using (ContexteReplicateur ctx =
                        await Service.CreateContextAsync(tt).ConfigureAwait(false))
                    {

                        var newPlannedTasks = new Dictionary<string, TaskInfo>();
                        // Only non-quarantined rows of this replicator are read; the six schedule
                        // columns are joined with spaces into one string parsed by CronTache.Plan.
                        await ctx.SqlForEachAsync(@"SELECT no_crontab::VARCHAR, lastexecution, minutes || ' ' || heures || ' ' || jom || ' ' || mois || ' ' || annee || ' ' || jos AS plan, libelle FROM crontab WHERE no_rep_replicateur = {0} AND quarantaine = 0", r =>
                        {
                            var task = new TaskInfo
                            {
                                NoTache = r.GetString(0),
                                Libelle = r.GetString("libelle"),
                                Plan = new CronTache.Plan(r.GetString("plan"))
                            };
                            // The next run is computed from the last execution in local time, so a
                            // slot already in the past makes the task due on the next pass.
                            task.NextExecution =
                                task.Plan.GetNextExecution(r.GetDateTime("lastexecution").ToLocalTime());
                            // Rows whose computed next run is not later than year 2020 are left
                            // out, so the scheduler never starts them.
                            if (task.NextExecution.Year > 2020)
                            {
                                ctx.Logs.Debug(task.ToString());
                                newPlannedTasks.Add(task.NoTache, task);
                            }
                        }, Convert.ToInt64(Service.Env.NoReplicateur)).ConfigureAwait(false);

                        var newSortedTasks = newPlannedTasks.Values.ToList();
                        newSortedTasks.Sort((a, b) => a.NextExecution.CompareTo(b.NextExecution));
                        // Both structures are built outside the lock and swapped together, so
                        // readers never see a dictionary and list from different loads.
                        lock (_LaunchedTasks)
                        {
                            _TaskInfos = newPlannedTasks;
                            _SortedTasks = newSortedTasks;
                        }
                    }
                }
            }
            else
                tt.Logs.Info("La configuration locale n'a pas été trouvée, aucune tâche CRON n'a été chargée !");
            _FlushedConf = flushedConf;
        }

        /// <summary>
        /// Returns null when no row matches or when building the task throws; the exception is
        /// logged as a warning rather than rethrown.
        /// </summary>
        private async Task<CronTache> CreateCronTaskFromBddAsync(ContexteReplicateur ctx, string NoTask)
        {
            CronTache task = null;
            AutoSqlQuery<CronTaskDefinition> query;
            using (ctx.Doing("Chargement de la tâche CRON #{0}", NoTask))
            {
                query = new AutoSqlQuery<CronTaskDefinition>(
                    "crontab AS c", "c.no_crontab = {0}");
                await ctx.SqlForEachAsync(query.BuildQuery(), r =>
                {
                    try
                    {
                        task = CronTache.CreateFromDefinition(query.Fetch(r));
                    }
                    catch (Exception x)
                    {
                        ctx.Logs.Warning(new UEG_Exception(x, 33554580, r.GetString("No")));
                    }
                }, Convert.ToInt64(NoTask)).ConfigureAwait(false);
            }

            return task;
        }

        /// <summary>
        /// An empty label or missing PluginInfos throws ArgumentException before anything is
        /// queued.
        /// </summary>
        public void PlanExecuteNow(ProgressTraitment tt, CronTache task)
        {
            if (task.Libelle == "")
                throw new ArgumentException("La tâche indiquée n'a pas de libellé !");
            if (task.PluginInfos == null)
                throw new ArgumentException();
            _ManualTasks.Enqueue(task);
            tt.Logs.Info("Demande d'exécution de la tâche automatisée {0}", task.Libelle);
            SignalJob();
        }

        private async Task RunTask(ProgressTraitment tt, CronTache task)
        {
            using (var ptt = new ProgressTraitment(LString.From("Cage Exec. CRON «{0}» ({1})", task.Libelle, task.LogName), tt, tt.Logs.CreateLogOperation()))
            {
                // Slots are taken per type first, then globally, and released in reverse order by
                // the nested finally blocks; if waiting for the global slot fails, the per-type
                // slot is still released.
                var lockTask = _Locks.GetOrAdd(task.GetType(), t => new SemaphoreSlim(task.RunLimit));
                using (ptt.Doing("Attente slot tâche d'exécution disponible..."))
                    await lockTask.WaitAsync().ConfigureAwait(false);
                try
                {
                    using (ptt.Doing("Attente slot général d'exécution disponible..."))
                        await _ConcurrentTasks.WaitAsync().ConfigureAwait(false);
                    try
                    {
                        // LongRunning gives the blocking task.Run its own thread; the delegate
                        // catches and logs every exception, so this await completes normally and
                        // rescheduling always follows.
                        await Task.Factory.StartNew(args =>
                        {
                            // While a non-TLR service is syncing its database, the run is skipped,
                            // but the task still leaves _LaunchedTasks and is rescheduled in the
                            // finally block.
                            if (!Service.IsTLR && Service.SyncInProgress != RepDaemon.SyncBddStep.None)
                                return;
                            try
                            {
                                ptt.Logs.Info("Exécution de la tâche CRON «{0}» ({1})", task.Libelle, task.LogName);
                                MetricsManager.App.AddUsage($"cron_{task.GetType().FullName}", true);
                                if ((task.Flags & CronTabOptions.FLAG_MESSAGE) > 0)
                                    Service.Notify(ptt, "MSGCRON", task.Libelle, SessionType.SessionSystem);
                                string output;
                                using (var ctx = Service.CreateContext(ptt, task.NoProfil))
                                {
                                    // The task runs with the rights of its profile.
                                    ctx.RepEnvironment.Rights = norroZo.Right.MetierParametreRight.GetCacheRights(ctx, task.NoProfil);
                                    output = task.Run(ctx, LoadPack.StringFormat("le service de réplication «{0}»", Service.Config.HostName));
                                }
                                // An empty output is logged as a translated placeholder instead of
                                // nothing.
                                if (output == "")
                                    output = "(" + LoadPack.Translate("Aucune sortie") + ")";
                                ptt.Logs.Info(LoadPack.StringFormat("Sortie : {0}", output));
                                if ((task.Flags & CronTabOptions.FLAG_MESSAGE) > 0)
                                    Service.Notify(ptt, "MSGCRONEND", task.Libelle, SessionType.SessionSystem);
                            }
                            catch (Exception ex)
                            {
                                ptt.Logs.Error(ex);
                            }
                        }, null, TaskCreationOptions.LongRunning).ConfigureAwait(false);
                    }
                    finally
                    {
                        lock (_LaunchedTasks)
                        {
                            _LaunchedTasks.Remove(task);

                            // Only tasks from the schedule have an entry to refresh; manual tasks
                            // without a crontab number are just removed from the running list.
                            if (task.NoTache != null && task.NoTache != "" && _TaskInfos.ContainsKey(task.NoTache))
                            {
                                var now = DateTime.Now;
                                var info = _TaskInfos[task.NoTache];
                                // The task's own NextExecution is kept if still ahead; otherwise
                                // it is recomputed from now.
                                info.NextExecution = task.NextExecution > now ? task.NextExecution : task.GetNextExecution(now);
                                // An entry whose next run is still in the past is dropped from the
                                // sorted list but stays in _TaskInfos until the next reload.
                                if (info.NextExecution < now) _SortedTasks.Remove(info);
                                _SortedTasks.Sort((a, b) => a.NextExecution.CompareTo(b.NextExecution));
                            }
                        }
                        _ConcurrentTasks.Release();
                    }
                }
                finally
                {
                    lockTask.Release();
                }
            }
        }

        /// <summary>
        /// The whole pass is skipped when the service is not ready, the SQL pool is disconnected,
        /// or a non-TLR service is syncing.
        /// </summary>
        protected override async Task RunAsync(ProgressTraitment tt)
        {
            // Si le service n'est pas court-circuité
            if (!Service.IsReady || !Service.SqlPool.Connected
                || (
                    !Service.IsTLR
                    && Service.SyncInProgress != RepDaemon.SyncBddStep.None))
                return;

            using (tt.Doing("Planification"))
            {
                while (_FlushConf != _FlushedConf)
                    await _ReloadConfAsync(tt).ConfigureAwait(false);
                CronTache manual;
                // Manual tasks bypass the schedule: each is marked as launched and started without
                // awaiting, so the pass goes on while it runs.
                while (_ManualTasks.TryDequeue(out manual))
                {
                    lock (_LaunchedTasks)
                        _LaunchedTasks.Add(manual);
#pragma warning disable 4014
                    RunTask(tt, manual);
#pragma warning restore 4014
                }

                List<TaskInfo> toStart = null;
                lock (_LaunchedTasks)
                {
                    var now = DateTime.Now;
                    bool changed = false;
                    // The list is sorted by NextExecution, so the loop stops at the first future
                    // task. Example: with tasks due at 10:00, 10:05 and 11:00 and now at 10:07,
                    // the first two are rescheduled from 10:07 and considered, and 11:00 ends the
                    // loop.
                    foreach (var task in _SortedTasks)
                    {
                        if (task.NextExecution > now) break;
                        changed = true;
                        task.NextExecution = task.Plan.GetNextExecution(now);
                        // A due task already running is rescheduled but not started again, so the
                        // schedule never launches a second copy of the same crontab row.
                        if (_LaunchedTasks.Any(t => t.NoTache == task.NoTache)) continue;
                        if (toStart == null) toStart = new List<TaskInfo>();
                        toStart.Add(task);
                    }
                    // NextExecution values changed inside the loop, so the list is re-sorted to
                    // keep the early break in the loop valid.
                    if (changed)
                        _SortedTasks.Sort((a, b) => a.NextExecution.CompareTo(b.NextExecution));
                }
                if (toStart != null)
                {
                    foreach (var task in toStart)
                    {
                        // This context has no profile and only reads the definition; RunTask later
                        // creates one for the task's own profile.
                        using (var ctx = Service.CreateContext(tt, null))
                        {
                            CronTache cronTask = await CreateCronTaskFromBddAsync(ctx, task.NoTache).ConfigureAwait(false);
                            if (cronTask != null)
                            {
                                lock (_LaunchedTasks)
                                    _LaunchedTasks.Add(cronTask);
#pragma warning disable 4014
                                RunTask(tt, cronTask);
#pragma warning restore 4014
                            }
                            else
                                lock (_LaunchedTasks)
                                {
                                    _TaskInfos.Remove(task.NoTache);
                                    _SortedTasks.RemoveAll(t => t.NoTache == task.NoTache);
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Light schedule entry holding the crontab number, label, parsed plan and next run; the
        /// full CronTache is built from the database only when the entry becomes due.
        /// </summary>
        private class TaskInfo
        {
            public string NoTache;
            public string Libelle;
            public CronTache.Plan Plan;
            public DateTime NextExecution;

            public override string ToString()
            {
                return $"Tâche «{Libelle}» chargée, à exécuter le {NextExecution.ToLongDateString()} à {NextExecution.ToShortTimeString()}, heure locale !";
            }
        }
    }
}
