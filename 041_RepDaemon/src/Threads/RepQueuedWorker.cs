/*
 * Stores deferred jobs in the internalqueuedworks table and runs them on the thread pool, either
 * at once or when their execution date arrives. Enqueue calls the work's OnEnqueue hook, inserts
 * the work's XML to get a row id, and passes a WorkInfo to _InternalEnqueue, which either starts
 * it through _TryRun or keeps it in _JobsList. A one-shot timer, rebuilt by _RecomputeNextCall,
 * fires at the earliest dated job and starts the due jobs through _HandleJobsQueue. _Counters
 * limits how many jobs of each ProcessType run at the same time, and each finished run frees its
 * slot and rescans the list. _RunWork marks the row as running, reloads the work from the table
 * and runs it, then deletes the row on success or stores an error dump.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading;
using LoadResources;
using logger;
using NetworkLayer.Comm;
using TemplateObjet;
using TemplateObjet.API;
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionSQL;

namespace RepDaemon.Threads
{
	public class RepQueuedWorker
	{
		private readonly RepDaemon _ParentDaemon;

		/// <summary>
		/// Number of jobs running now for each ProcessType, guarded by its own lock and compared
		/// with MaxOfThisType in _TryRun.
		/// </summary>
		private readonly Dictionary<string, int> _Counters = new Dictionary<string, int>();
		/// <summary>
		/// Waiting jobs: a dated entry waits for its time, and an undated entry was due but refused
		/// by its type limit. Its lock also guards replacement of _NextCall.
		/// </summary>
		private readonly List<WorkInfo> _JobsList = new List<WorkInfo>();
		/// <summary>
		/// One-shot timer for the nearest dated job; _RecomputeNextCall disposes it and creates a
		/// new one rather than rescheduling it.
		/// </summary>
		private Timer _NextCall;

		public WorkInfo[] CurrentJobs
		{
			get
			{
				lock (_JobsList)
				{
					// Returns a copy of the list so callers can enumerate it without holding the
					// lock; the WorkInfo objects in it are still shared.
					return _JobsList.ToArray();
				}
			}
		}

		/// <summary>
		/// In-memory record of a queued job; the full work is reloaded from the table by No when it
		/// runs.
		/// </summary>
		public class WorkInfo
		{
			public readonly long No;
			public readonly string Type;
			/// <summary>
			/// Cleared once the job is due, so an undated entry still in the list is retried on
			/// every rescan.
			/// </summary>
			public DateTime? ExecutionDate;
			public readonly int MaxOfThisType;
			public readonly string Title;

			public WorkInfo(RepQueuedWork work)
			{
				No = work.NoWork;
				Type = work.ProcessType;
				Title = work.GetWorkTitle();
				MaxOfThisType = work.MaxProcessOfThisType;
			}
		}

		public RepQueuedWorker(RepDaemon ParentDaemon)
		{
			_ParentDaemon = ParentDaemon;
		}

		/// <summary>
		/// If OnEnqueue returns false, nothing is stored or queued. The id returned by the INSERT
		/// is set on the work through SetFromBase before queuing, so the WorkInfo's No matches the
		/// stored row.
		/// </summary>
		internal void Enqueue(ContexteReplicateur ctx, RepQueuedWork work, DateTime executionDate)
		{
			if (work == null) return;

			using (var mainTokl = ctx.Doing("Nouveau travail à faire ({0})", work.ToString()))
			{
				mainTokl.SetProgress("Pré-travail");
				if (!work.OnEnqueue(ctx.ProgressTraitment, ctx.SqlConnection, _ParentDaemon))
				{
					return;
				}

				mainTokl.SetProgress("Sauvegarde");

				var Cmd = new StringBuilder();
				Cmd.Append(
					"INSERT INTO internalqueuedworks (title, created, execution_date, job) VALUES ('");
				Cmd.Append(work.GetWorkTitle().SqlEscape());
				Cmd.Append("', '" + StringSQL.FormatSQLDateTime(DateTime.UtcNow) + "', '");
				Cmd.Append(StringSQL.FormatSQLDateTime(executionDate));
				Cmd.Append("', '");
				Cmd.Append(work.ToXml().SqlEscape());
				Cmd.Append("') RETURNING no_internalqueuedworks");
				ctx.SQLReader(Cmd.ToString(), result => { work.SetFromBase(result.DataReader.GetInt64(0), executionDate); });

				mainTokl.SetProgress("Mise en queue");
				_InternalEnqueue(work, executionDate);
			}
		}

		/// <summary>
		/// Runs entirely under the _JobsList lock, so the old timer is stopped and disposed before
		/// its replacement is created, and errors from disposing are ignored. Undated entries are
		/// skipped, so when no dated job remains no timer is left. Example: a nearest date 2.5 s
		/// away gives callInMS 2501, and a date already past gives a negative value that is clamped
		/// to 1, so the timer fires at once.
		/// </summary>
		private void _RecomputeNextCall()
		{
			lock (_JobsList)
			{
				if (_NextCall != null)
				{
					try
					{
						_NextCall.Change(-1, -1);
						_NextCall.Dispose();
					}
					catch
					{
						// ignored
					}
					finally
					{
						_NextCall = null;
					}
				}

				WorkInfo nearestJob = null;
				foreach (var w in _JobsList)
				{
					if (w.ExecutionDate.HasValue)
					{
						if (nearestJob == null)
						{
							nearestJob = w;
						}
						else
						{
							if (nearestJob.ExecutionDate > w.ExecutionDate)
							{
								nearestJob = w;
							}
						}
					}
				}

				if (nearestJob != null)
				{
					// The extra millisecond keeps the timer from firing exactly at the date, where
					// _HandleJobsQueue's strict "earlier than now" test would skip the job.
					long callInMS = (long) nearestJob.ExecutionDate.Value.Subtract(DateTime.UtcNow).TotalMilliseconds + 1;
					if (callInMS < 1) callInMS = 1;

					// A period of -1 makes the timer fire once; the callback starts due jobs and
					// then arms the next timer.
					_NextCall = new Timer(
						state =>
						{
							try
							{
								_HandleJobsQueue();
								_RecomputeNextCall();
							}
							catch (Exception e)
							{
								ULog.AppLog.Critical(e, "erreur lors de la mise en attente des prochains travaux différés");
							}
						}, null, callInMS, -1);
				}
			}
		}

		/// <summary>
		/// The check and the increment happen under one lock, so two callers cannot both take the
		/// last slot. Example: with MaxOfThisType 2 and two jobs of that type running, it returns
		/// false and the job stays where it is. A value of 0 or less means the job can never start.
		/// </summary>
		private bool _TryRun(WorkInfo job)
		{
			string countersKey = job.Type;

			lock (_Counters)
			{
				if (!_Counters.ContainsKey(countersKey))
				{
					_Counters.Add(countersKey, 0);
				}

				if (_Counters[countersKey] >= job.MaxOfThisType)
				{
					return false;
				}

				_Counters[countersKey]++;
			}

			ThreadPool.QueueUserWorkItem(State =>
			{
				try
				{
					try
					{
						_RunWork(job.No);
					}
					finally
					{
						// Decremented in finally so the slot is freed even when _RunWork throws;
						// the rescan that follows lets a job held back by the limit start.
						lock (_Counters)
						{
							_Counters[countersKey]--;
						}
					}

					_HandleJobsQueue();
				}
				catch (Exception e)
				{
					ULog.AppLog.Error(e, "erreur à la programmation du prochain travail ?!");
				}
			});

			return true;
		}

		/// <summary>
		/// Starts every job whose date is null or already past, and removes the started ones only
		/// after the loop because the list cannot change while it is enumerated. The date is
		/// cleared before _TryRun, so a job refused by its type limit stays as an undated entry
		/// until a finishing job triggers the next rescan.
		/// </summary>
		private void _HandleJobsQueue()
		{
			lock (_JobsList)
			{
				Queue<WorkInfo> toRemove = null;
				var dtNow = DateTime.UtcNow;
				foreach (var job in _JobsList)
				{
					if (job.ExecutionDate.HasValue && !(job.ExecutionDate < dtNow))
					{
						continue;
					}

					job.ExecutionDate = null;
					if (_TryRun(job))
					{
						if (toRemove == null)
						{
							toRemove = new Queue<WorkInfo>();
						}

						toRemove.Enqueue(job);
					}
				}

				if (toRemove != null)
				{
					while (toRemove.Count > 0)
					{
						_JobsList.Remove(toRemove.Dequeue());
					}
				}
			}
		}

		/// <summary>
		/// A due job is tried at once; if its type is full it joins the list and the list is
		/// rescanned. A future job is stored with its date and the timer is recomputed.
		/// </summary>
		private void _InternalEnqueue(RepQueuedWork work, DateTime executionDate)
		{
			if (work == null) return;

			WorkInfo newW = new WorkInfo(work);

			if (executionDate <= DateTime.UtcNow)
			{
				if (_TryRun(newW))
				{
					return;
				}

				lock (_JobsList)
				{
					_JobsList.Add(newW);
				}

				// Rescans because a slot may have been freed between the refusal and the Add.
				_HandleJobsQueue();
			}
			else
			{
				newW.ExecutionDate = executionDate;
				lock (_JobsList)
				{
					_JobsList.Add(newW);
				}

				_RecomputeNextCall();
			}
		}

		/// <summary>
		/// Returns null when no row matches the id. The job column is deserialized, and the row's
		/// id and execution date are restored on the object.
		/// </summary>
		private RepQueuedWork LoadWorkFromBase(ProgressTraitment tt, DbConnection sqlConnection, long noWork)
		{
			RepQueuedWork work = null;
			var LoadReader = new SQLDirectReader(sqlConnection,
				"SELECT job, execution_date, no_internalqueuedworks FROM internalqueuedworks WHERE " +
				"no_internalqueuedworks = '" + noWork +
				"'");
			LoadReader.DatasTraitment += (Reader, SqlDataResult) =>
			{
				while (SqlDataResult.DataReader.Read())
				{
					work = RepQueuedWork.LoadFromXMLWithError(SqlDataResult.DataReader.GetString(0));
					work.SetFromBase(SqlDataResult.DataReader.GetInt64(2), SqlDataResult.DataReader.GetDateTime(1));
				}
			};
			LoadReader.Execute(tt);

			return work;
		}

		/// <summary>
		/// A pooled connection is held only around each database step and returned in finally, so
		/// none is held while the work runs. Any failure, including a missing row, is logged and
		/// passed to _MarkFinished, which runs in every case. Only an error during that final
		/// marking reaches the outer catch.
		/// </summary>
		private void _RunWork(long NoWork)
		{
			using (var tt = _ParentDaemon.CreateTraitment(LString.From("Exécution du travail différé n°{0}", NoWork), "rqw"))
			{
				try
				{
					Exception exToTransmit = null;
					RepQueuedWork work = null;

					try
					{
						var conn = _ParentDaemon.SqlPool.GetConnection(tt);
						try
						{
							using (tt.Doing("Marquage exécution"))
							{
								_MarkExecution(tt, conn, NoWork);
							}

							using (tt.Doing("Chargement du travail"))
							{
								work = LoadWorkFromBase(tt, conn, NoWork);
							}
						}
						finally
						{
							_ParentDaemon.SqlPool.Delock(conn);
						}

						if (work == null)
						{
							throw new LException("Travail non trouvé");
						}

						work.Run(tt, _ParentDaemon, work.ExecutionDate);
					}
					catch (Exception e)
					{
						tt.Logs.Error(e, "Erreur lors de l'éxécution du travail n°{0}", NoWork);
						exToTransmit = e;
					}
					finally
					{
						using (tt.Doing("Marquage de fin de la queue de travaux"))
						{
							var conn = _ParentDaemon.SqlPool.GetConnection(tt);
							try
							{
								_MarkFinished(tt, conn, NoWork, exToTransmit);
							}
							finally
							{
								_ParentDaemon.SqlPool.Delock(conn);
							}
						}
					}
				}
				catch (Exception e)
				{
					tt.Logs.Error(e, "Erreur fatale lors de la fin de l'éxécution du travail n°{0}", NoWork);
				}
			}
		}

		/// <summary>
		/// Sets state to 1 and records last_execution before the work is loaded.
		/// </summary>
		private void _MarkExecution(ProgressTraitment tt, DbConnection sqlConnection, long WorkNo)
		{
			SQLDirectReader Cmd = new SQLDirectReader(sqlConnection,
				"UPDATE internalqueuedworks SET last_execution = '" + StringSQL.FormatSQLDateTime(DateTime.UtcNow) +
				"', state = 1 WHERE no_internalqueuedworks = " + WorkNo);
			Cmd.Execute(tt);
		}

		/// <summary>
		/// On success the row is deleted. On failure the message and stack trace of the exception
		/// and of each inner exception are stored in error_dump, with newlines turned into "||",
		/// and state is raised by one, so a row already marked 1 becomes 2. Inserting at position 0
		/// puts the innermost exception first: an outer exception with one inner gives
		/// "innerMessageinnerStack // outerMessageouterStack // ".
		/// </summary>
		private void _MarkFinished(ProgressTraitment tt, DbConnection sqlConnection, long NoWork, Exception e)
		{
			var Cmd = new StringBuilder();
			if (e == null)
			{
				Cmd.Append("DELETE FROM internalqueuedworks ");
			}
			else
			{
				// Gérer toute la pile des exceptions innerException
				for (var inner = e; inner != null; inner = inner.InnerException)
				{
					Cmd.Insert(0, " // ");
					Cmd.Insert(0, inner.StackTrace.Replace(Environment.NewLine, "||").AddSlash());
					Cmd.Insert(0, inner.Message.Replace(Environment.NewLine, "||").AddSlash());
				}

				Cmd.Insert(0, "UPDATE internalqueuedworks SET state = state + 1, last_execution = '" +
				              StringSQL.FormatSQLDateTime(DateTime.UtcNow) + "', error_dump = '");
				Cmd.Append("'");
			}

			Cmd.AppendFormat(" WHERE no_internalqueuedworks = {0}", NoWork);

			var Query = new SQLDirectReader(sqlConnection, Cmd.ToString());
			Query.Execute(tt);
		}

		/// <summary>
		/// Deletes every row with this title and removes the matching waiting entries, then
		/// rebuilds the timer. A job already handed to the thread pool is no longer in _JobsList,
		/// so it is not stopped here.
		/// </summary>
		public void Delete(ContexteMetier ctx, string WorkTitle)
		{
			using (ctx.Doing("Suppression du travail à faire {0}", WorkTitle))
			{
				List<long> deletedJobs = new List<long>();
				var Cmd = new StringBuilder();
				Cmd.AppendFormat("DELETE FROM internalqueuedworks WHERE title = '{0}' RETURNING no_internalqueuedworks", (WorkTitle ?? string.Empty).SqlEscape());
				ctx.SQLReader(Cmd.ToString(), result => deletedJobs.Add(result.DataReader.GetInt64(0)));

				lock (_JobsList)
				{
					foreach (long noWork in deletedJobs)
					{
						_JobsList.RemoveAll(w => w.No == noWork);
					}

					// The nested lock taken by _RecomputeNextCall is allowed because Monitor locks
					// are reentrant.
					_RecomputeNextCall();
				}
			}
		}

		/// <summary>
		/// On a pool thread, clears the list and requeues every row still in state 0 with its
		/// stored date, so past dates run at once and future dates arm the timer. All ids are read
		/// first and then each work is loaded in turn; a failure on one job is logged and the rest
		/// continue. Rows in state 1 or higher, whether started or failed, are not resumed.
		/// </summary>
		public void BeginResumeJobs()
		{
			ThreadPool.QueueUserWorkItem(a =>
			{
				using (var mainTken = _ParentDaemon.CreateTraitment(LString.From("Travaux différés"), "rep-queued-work"))
				{
					try
					{
						using (var loadTkl = mainTken.Doing("Chargement des travaux à faire"))
						{
							lock (_JobsList)
							{
								_JobsList.Clear();
							}

							using (var ctx = _ParentDaemon.CreateContext(mainTken, null))
							{
								var jobs = new Queue<KeyValuePair<long, DateTime>>();
								ctx.SQLReader(
									"SELECT execution_date, no_internalqueuedworks FROM internalqueuedworks WHERE state = 0",
									result =>
									{
										jobs.Enqueue(
											new KeyValuePair<long, DateTime>(result.DataReader.GetInt64(1),
												result.DataReader.GetDateTime(0)));
									});

								int i = 0;
								int jobCount = jobs.Count;
								while (jobs.Count > 0)
								{
									KeyValuePair<long, DateTime> job = jobs.Dequeue();
									loadTkl.SetProgress("Travail {0}/{1}", ++i, jobCount);
									try
									{
										RepQueuedWork work = LoadWorkFromBase(mainTken, ctx.SqlConnection, job.Key);
										_InternalEnqueue(work, job.Value);
									}
									catch (Exception e)
									{
										ctx.Logs.Error(e);
									}
								}
							}
						}
					}
					catch (Exception e)
					{
						mainTken.Logs.Error(e);
					}
				}
			});
		}
	}
}
