/*
 * Schedules named periodic jobs on top of the background loop. Every five seconds, or sooner when
 * signalled, RunAsync picks the registered jobs that are due and starts each one on its own task,
 * so the loop never waits for a job body. A job is due when its planned date has passed, or when
 * more than Beat seconds have gone by since its last launch. A job whose previous task is still
 * running is skipped with a warning. Jobs may share a SemaphoreSlim to limit how many run
 * together, and stopping waits for the running job tasks.
 */
using RepClient;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TemplateObjet;

namespace RepDaemon.Threads
{
    public class RepHeartBeat : BackgroundService
	{
		public class RepHeartProc
		{
			public readonly SemaphoreSlim Lock;

			/// <summary>
			/// Holds the running task. The task sets this back to null when it ends, so a non-null,
			/// unfinished task means the job is busy.
			/// </summary>
			internal Task _CurrentExecutionTask;

			public int Beat { get; internal set; } = 30; // Nombre de secondes entre deux exécutions
			public string Name { get; internal set; } = "";
			/// <summary>
			/// Set after each launch attempt, not when the job finishes, so Beat is measured from
			/// launch to launch.
			/// </summary>
			public DateTime LastExecute { get; internal set; } = DateTime.UtcNow;
			public ProgressTraitment Traitment { get; internal set; }


			public TimeSpan EllapsedTimeFromLastExecute => DateTime.UtcNow - LastExecute;

			#region callback
			internal readonly Action<RepHeartProc> Callback;
			internal readonly Func<RepHeartProc, Task> CallbackAsync;
			#endregion

			#region PlannedExecution
			/// <summary>
			/// A sentinel value: only a date with a later year counts as a planned run.
			/// </summary>
			private DateTime _PlanNextExecution = new DateTime(2000, 1, 1);
			/// <summary>
			/// Reading this has a side effect: a planned date that has arrived is reset to the
			/// sentinel, so it fires only once. Example: with Beat 30 and the last launch 31 s ago,
			/// the result is true; at 20 s with no plan due, it is false.
			/// </summary>
			public bool NeedExecution
			{
				get
				{
					if (_PlanNextExecution.Year > 2000 && _PlanNextExecution <= DateTime.UtcNow)
					{
						_PlanNextExecution = new DateTime(2000, 1, 1);
						return true;
					}

					if ((DateTime.UtcNow - LastExecute).TotalSeconds > Beat)
					{
						return true;
					}

					return false;
				}
			}

			/// <summary>
			/// Asks for one extra run at the given date. Once that run is taken, the job goes back
			/// to Beat timing.
			/// </summary>
			public void ExecuteAt(DateTime Date)
			{
				_PlanNextExecution = Date;
			}
			#endregion


			/// <summary>
			/// Constructeur sous forme de délégué (synchrone)
			/// </summary>
			/// <param name="name"></param>
			/// <param name="beat"></param>
			/// <param name="callback"></param>
			public RepHeartProc(string name, int beat, Action<RepHeartProc> callback, SemaphoreSlim lockMecanism = null)
			{
				Lock = lockMecanism;
				Beat = beat;
				Name = name;
				Callback = callback;
			}

			/// <summary>
			/// Constructeur sous forme de délégué Task(asynchrone)
			/// </summary>
			/// <param name="name"></param>
			/// <param name="beat"></param>
			/// <param name="asyncCallback"></param>
			public RepHeartProc(string name, int beat, Func<RepHeartProc, Task> asyncCallback, SemaphoreSlim lockMecanism = null)
			{
				Lock = lockMecanism;
				Beat = beat;
				Name = name;
				CallbackAsync = asyncCallback;
			}

		}

		/// <summary>
		/// Five-second idle timeout, so a due job is noticed within about five seconds even without
		/// SignalJob.
		/// </summary>
		protected override int Tick { get { return 5; } }

		/// <summary>
		/// Locked on itself by AddCheck and by the due-job scan.
		/// </summary>
		List<RepHeartProc> _Hearts = new List<RepHeartProc>();

		public RepHeartBeat(RepDaemon service, string logName) : base(service, logName) { }

		public override string ToString()
		{
			return "Ordonnanceur";
		}

		// Attente de la fin des check
		protected override async Task OnStop(ProgressTraitment tt)
		{
			await base.OnStop(tt);
			using (tt.Doing("Attente fin tâches"))
			{
				foreach (var check in _Hearts)
				{
					// Read once into a local, because the job's own finally can set the field to
					// null between the check and the await.
					var ect = check._CurrentExecutionTask;
					if (ect != null)
					{
						await ect.ConfigureAwait(false);
					}
				}
			}
		}

		protected override async Task RunAsync(ProgressTraitment tt)
		{
			RepHeartProc[] hc;
			lock (_Hearts)
			{
				// NeedExecution runs under the lock, so a planned date is used up here even when
				// the job is then skipped as busy.
				hc = _Hearts.Where(h => h.NeedExecution).ToArray();
			}

			foreach (var h in hc)
			{
				using (tt.Doing("{0}", h.Name))
				{
					try
					{
						RepHeartProc heart = h;
						heart.Traitment = tt;

						// A job whose previous task has not completed yet is skipped, whatever
						// state that task is in.
						if (heart._CurrentExecutionTask?.IsCompleted == false)
						{
							tt.Logs.Warning("Le processus '{0}' est déjà en cours d'exécution, on skip cette exécution !", heart.Name);
						}
						else if (heart.CallbackAsync != null)
						{
							// Async jobs get a child treatment named after the job. lt switches to
							// it, so later errors are logged there, and only when no cancellation
							// was requested.
							heart._CurrentExecutionTask = Task.Run(async () =>
							{
								var lt = tt;
								try
								{
									using (var ntt = new ProgressTraitment(LoadResources.LString.From("{0}", heart.Name), lt))//< Nouvelle vie
									{
										lt = ntt;
										if (heart.Lock != null)
										{
											using (ntt.Doing("Attente disponibilité CPU"))
											{
												// The wait for the shared lock happens inside the
												// job task, so a job blocked here counts as busy and
												// later passes skip it.
												await heart.Lock.WaitAsync().ConfigureAwait(false);
											}
										}

										try
										{

											heart.Traitment = ntt;
											await heart.CallbackAsync(heart).ConfigureAwait(false);
										}
										finally
										{
											if (heart.Lock != null)
											{
												heart.Lock.Release();
											}
										}
									}
								}
								catch (Exception ex)
								{
									if (!lt.CancellationToken.IsCancellationRequested)
										lt.Logs.Error(ex);
								}
								finally
								{
									heart._CurrentExecutionTask = null;
								}
							});
						}
						else
						{
							// Sync callbacks run on a LongRunning task that receives the treatment
							// and job as a state tuple. The shared lock is taken with a blocking
							// Wait.
							heart._CurrentExecutionTask = Task.Factory.StartNew((args) =>
							{
								try
								{
									var arg = (Tuple<ProgressTraitment, RepHeartProc>)args;
									var lt = arg.Item1;
									try
									{
										using (var ntt = new ProgressTraitment(LoadResources.LString.From("{0}", heart.Name), lt))//< Nouvelle vie
										{
											lt = ntt;
											if (arg.Item2.Lock != null)
											{
												using (ntt.Doing("Attente disponibilité CPU"))
												{
													arg.Item2.Lock.Wait();
												}
											}

											try
											{

												arg.Item2.Traitment = ntt;
												arg.Item2.Callback(heart);
											}
											finally
											{
												if (arg.Item2.Lock != null)
												{
													arg.Item2.Lock.Release();
												}
											}
										}
									}
									catch (Exception ex)
									{
										if (!lt.CancellationToken.IsCancellationRequested)
											lt.Logs.Error(ex);
									}
									finally
									{
										arg.Item2._CurrentExecutionTask = null;
									}
								}
								catch
								{
								}
							}, new Tuple<ProgressTraitment, RepHeartProc>(tt, heart), TaskCreationOptions.LongRunning);
						}
						// A job that finished before its task was stored leaves a completed task
						// that its own finally could not clear. Clearing it here leaves the field
						// null, as for any other finished job.
						if (heart._CurrentExecutionTask?.Status == TaskStatus.RanToCompletion)
						{
							heart._CurrentExecutionTask = null;
						}
					}
					catch (Exception ex)
					{
						tt.Logs.Error(ex);
					}
					finally
					{
						// Stamped even when the job is skipped or fails to launch, so a busy job
						// is tried again only after another full Beat.
						h.LastExecute = DateTime.UtcNow;
					}
				}
			}
			await Task.Yield();
		}

		public RepHeartProc AddCheck(int beat, string name, Action<RepHeartProc> proc, SemaphoreSlim lockMecanism = null)
		{
			var newheart = new RepHeartProc(name, beat, proc, lockMecanism);
			// The first run is planned 5 to 64 seconds ahead, since Next(60) gives 0 to 59.
			newheart.ExecuteAt(DateTime.UtcNow.AddSeconds(5).AddSeconds(new Random().Next(60))); //< A la première itération on tire au hasard une seconde
			lock (_Hearts)
			{
				_Hearts.Add(newheart);
			}
			return newheart;
		}

		public RepHeartProc AddCheck(int beat, string name, Func<RepHeartProc, Task> asyncProc, SemaphoreSlim lockMecanism = null)
		{
			var newheart = new RepHeartProc(name, beat, asyncProc, lockMecanism);
			// Async jobs start 0 to 59 seconds ahead, with no five-second offset.
			newheart.ExecuteAt(DateTime.UtcNow.AddSeconds(new Random().Next(60))); //< A la première itération on tire au hasard une seconde
			lock (_Hearts)
			{
				_Hearts.Add(newheart);
			}
			return newheart;
		}

	}
}
