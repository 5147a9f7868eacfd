using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LoadResources;
using TemplateObjet;

namespace RepGestionBase
{
    public partial class ReplicationDaemon
    {
        /// <summary>
        /// Temps (ms) que l'arrêt laisse aux tâches de fond pour se terminer.
        /// </summary>
        const int BackgroundTasksStopWait = 10000;

        /// <summary>
        /// Tâches de fond en cours, avec leur traitement.
        /// </summary>
        readonly Dictionary<ProgressTraitment, Task> _BackgroundTasks = new Dictionary<ProgressTraitment, Task>();

        /// <summary>
        /// Traitement du service, parent des traitements qu'il crée : l'annuler (à l'arrêt) les
        /// annule tous.
        /// </summary>
        public ProgressTraitment CoreTraitment { get; private set; }

        /// <summary>
        /// Un traitement du service ; avec un nom de journal, il écrit dans une opération de ce
        /// journal.
        /// </summary>
        public ProgressTraitment CreateTraitment(LString title, string log = null)
        {
            return new ProgressTraitment(title, CoreTraitment, log == null ? Logs : Logs.CreateLogOperation(log));
        }

        /// <summary>
        /// Un contexte de réplication du service pour ce traitement, au nom d'un profil (null : le
        /// service lui-même) ; il prend sa connexion au pool quand il en a besoin.
        /// </summary>
        public virtual ContexteReplicateur CreateContext(ProgressTraitment tt, string noProfil = null)
        {
            RepEnvironment environment = CreateEnvironment();
            environment.NoProfil = noProfil;
            return new ContexteReplicateur(tt, environment);
        }

        /// <summary>
        /// Comme CreateContext, sans occuper le fil de l'appelant.
        /// </summary>
        public Task<ContexteReplicateur> CreateContextAsync(ProgressTraitment tt, string noProfil = null)
        {
            return Task.Run(() => CreateContext(tt, noProfil));
        }

        #region Tâches de fond

        /// <summary>
        /// Exécute un travail en tâche de fond, dans un traitement du service ; une erreur est
        /// journalisée. Rend le traitement de la tâche.
        /// </summary>
        public ProgressTraitment BackgroundTaskRun(Func<ProgressTraitment, Task> work, string log = null)
        {
            return StartBackgroundTask(work.Method.Name, log, work);
        }

        /// <summary>
        /// Exécute un travail en tâche de fond, dans un contexte de réplication du service (fermé à
        /// la fin) ; une erreur est journalisée. Rend le traitement de la tâche.
        /// </summary>
        public ProgressTraitment BackgroundTaskRun(Func<ContexteReplicateur, Task> work, string log = null)
        {
            return StartBackgroundTask(work.Method.Name, log, async tt =>
            {
                using (var ctx = CreateContext(tt))
                    await work(ctx).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Exécute un travail en tâche de fond avec son argument, dans un traitement du service ;
        /// une erreur est journalisée. Rend le traitement de la tâche.
        /// </summary>
        public ProgressTraitment BackgroundTaskRun<T>(Func<ProgressTraitment, T, Task> work, T arg, string log = null)
        {
            return StartBackgroundTask(work.Method.Name, log, tt => work(tt, arg));
        }

        ProgressTraitment StartBackgroundTask(string name, string log, Func<ProgressTraitment, Task> work)
        {
            var tt = CreateTraitment(LString.From("Tâche de fond {0}", log ?? name), log);
            lock (_BackgroundTasks)
            {
                _BackgroundTasks[tt] = Task.Run(async () =>
                {
                    try
                    {
                        await work(tt).ConfigureAwait(false);
                    }
                    catch (Exception ex) when (ex is CancelException || ex is OperationCanceledException)
                    {
                        tt.Logs.Debug("Tâche de fond {0} annulée", log ?? name);
                    }
                    catch (Exception ex)
                    {
                        tt.Logs.Error(ex, "Erreur de la tâche de fond {0}", log ?? name);
                    }
                    finally
                    {
                        lock (_BackgroundTasks)
                            _BackgroundTasks.Remove(tt);
                        tt.Dispose();
                    }
                });
            }
            return tt;
        }

        /// <summary>
        /// Attend la fin des tâches de fond, au plus timeout ms ; celles qui restent sont
        /// journalisées.
        /// </summary>
        void WaitBackgroundTasks(ProgressTraitment tt, int timeout)
        {
            KeyValuePair<ProgressTraitment, Task>[] running;
            lock (_BackgroundTasks)
                running = _BackgroundTasks.ToArray();
            if (running.Length == 0)
                return;
            using (tt.Doing("Attente des tâches de fond"))
            {
                Task.WaitAny(Task.WhenAll(running.Select(r => r.Value)), Task.Delay(timeout));
                foreach (var r in running)
                    if (!r.Value.IsCompleted)
                        tt.Logs.Warning("La tâche de fond {0} ne s'est pas terminée et est abandonnée", r.Key.Title);
            }
        }

        #endregion
    }
}
