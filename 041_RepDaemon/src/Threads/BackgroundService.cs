/*
 * Runs a derived class's RunAsync over and over on a background task until its progress treatment
 * is cancelled. Between passes it waits for SignalJob, or for at most Tick seconds. Start and Stop
 * take turns through a one-slot semaphore. Start creates a fresh treatment from the owning daemon
 * and launches ExecutionLoop. Stop cancels that treatment, awaits the loop, disposes the treatment
 * and then calls OnStop. OnStarted runs once at the top of the loop, before the first pass.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using TemplateObjet;

namespace RepDaemon.Threads
{
    public abstract class BackgroundService
    {
		/// <summary>
		/// Lets only one Start or Stop run at a time, so the two never interleave while they read
		/// and replace ServiceTask and ServiceTraitment.
		/// </summary>
		private readonly SemaphoreSlim StartStopSem = new SemaphoreSlim(1);
		/// <summary>
		/// Auto-reset: a SignalJob wakes one idle wait and is then cleared. A signal sent while
		/// RunAsync is busy stays set, so the next idle wait returns at once.
		/// </summary>
		private readonly EventWaitHandle WaitingJobSync = new EventWaitHandle(false, EventResetMode.AutoReset);

		private ProgressTraitment ServiceTraitment;
		
		protected RepDaemon Service { get; private set; }

		protected Task ServiceTask { get; private set;  }

		public string LogName { get; private set; }

		/// <summary>
		/// Zero, the default, means idle waits have no timeout and only SignalJob wakes the loop.
		/// </summary>
		protected virtual int Tick { get; } //< Nombre de secondes avant vérification SANS attendre l'événement d'ajout de traitement

		public BackgroundService(RepDaemon service, string logName)
		{
			Service = service;
			LogName = logName;
		}

		public async Task Start(ProgressTraitment tt)
		{
            using (tt.Doing("Démarrage de {0}", this.ToString()))
            {
				using (tt.Doing("Attente dispo."))
				{
					await StartStopSem.WaitAsync().ConfigureAwait(false);
				}
				try
				{
					// While the loop is still running, Start does nothing; the finally still
					// releases the semaphore.
					if (ServiceTask != null && !ServiceTask.IsCompleted) return;
					ServiceTraitment?.Dispose();
					ServiceTraitment = null;
					ServiceTraitment = Service.CreateTraitment(LoadResources.LString.From(this.ToString()), LogName).NoUserCancel();
					ServiceTask = ExecutionLoop(ServiceTraitment);
				}
				catch
				{
					var st = ServiceTraitment;
					ServiceTraitment = null;
					st?.Dispose();
					throw;
				}
				finally
				{
					StartStopSem.Release();
				}
			}
		}

		public async Task Stop(ProgressTraitment tt)
		{
			using (tt.Doing("Arrêt de {0}", this.ToString()))
			{
				using (tt.Doing("Attente dispo."))
				{
					await StartStopSem.WaitAsync().ConfigureAwait(false);
				}
				try
				{
					ProgressTraitment curTraitment = ServiceTraitment;
					// Cancelling first makes ExecutionLoop leave its idle wait and its loop
					// condition, so the await below can complete.
					curTraitment?.SystemCancel(); //< On cancel le traitment
					Task curTask = ServiceTask;
					if (curTask != null)
					{
						using (tt.Doing("Attente fin du service"))
						{
							await curTask.ConfigureAwait(false);
						}
					}
					ServiceTask = null;
					ServiceTraitment = null;
					// The old treatment is disposed only after the loop has ended, so the loop
					// never logs through a disposed treatment.
					curTraitment?.Dispose();

					await OnStop(tt).ConfigureAwait(false);
				}
				finally
				{
					StartStopSem.Release();
				}
			}
		}

		protected virtual Task OnStarted(ProgressTraitment tt)
		{
			return Task.CompletedTask;
		}

		protected virtual Task OnStop(ProgressTraitment tt)
		{
			return Task.CompletedTask;
		}

		protected async Task ExecutionLoop(ProgressTraitment tt)
		{
			try
			{
				await OnStarted(tt).ConfigureAwait(false);

				while (!tt.CancellationToken.IsCancellationRequested)
				{
					try
					{
						// A failing pass is logged and the loop carries on. Once cancellation is
						// requested, exceptions are swallowed silently.
						await RunAsync(tt).ConfigureAwait(false);
					}
					catch (Exception ex) when (tt.CancellationToken.IsCancellationRequested == false)
					{
						tt.Logs.Error(ex);
					}
					catch
					{
						// Service arrété
					}

					if (!tt.CancellationToken.IsCancellationRequested)
					{
						using (tt.Doing("Idle"))
						{
							if (Tick == 0)
							{
								await WaitHandleAsync.WaitOneAsync(WaitingJobSync, tt.CancellationToken).ConfigureAwait(false);
							}
							else
							{
								// For example, with Tick 5 the loop waits at most 5000 ms before
								// the next pass, even without SignalJob.
								await WaitHandleAsync.WaitOneAsync(WaitingJobSync, Tick * 1000, tt.CancellationToken).ConfigureAwait(false);
							}
						}
					}
				}
			}
			catch (Exception ex) when (tt.CancellationToken.IsCancellationRequested == false)
			{
				tt.Logs.Error(ex);
			}
			catch { }
		}

		protected abstract Task RunAsync(ProgressTraitment tt);

		public void SignalJob()
		{
			WaitingJobSync.Set();
		}
	}
}
