/*
 * Scheduled task that reprocesses every operation still flagged _NeedsBDDImport.
 * RepostAllOperations lists those ids from the database, patches stored UPDATE instructions, then
 * calls RepostOperation for each one, counting failures in a caller-supplied StringBuilder.
 * RepostOperation reloads one job, clears the flag and runs it again, recording the error through
 * the daemon when it fails. Run uses a fresh log, refreshes the queue statistics and returns the
 * log as the task message.
 */
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionBase.Replication.Utilities;
using RepGestionSQL;
using System;
using System.Data.Common;
using System.Text;
using LoadResources;
using norroZo;
using TemplateObjet;
using norroZo.Utilitaire;

namespace RepDaemon.TachesCron
{
	public class RepostOperations : CronTache
	{
		public override string LogName => "repost-op";

		public static void RepostOperation(ProgressTraitment tt, RepEnvironment Environment, DbConnection SqlConnection, ulong OperationId)
		{
			using (tt.LogDoing("Retraitement de l'opération «{0}»", OpIdUtils.Format(OperationId)))
			{
				// An id with no matching job is skipped silently.
				RepJob j = RepJob.LoadFromBase(tt, SqlConnection, OperationId);

				if (j != null)
				{
					// The flag bit is cleared on the in-memory job before the job is processed
					// again.
					j.F = (OperationFlag)((int)j.F & ~(int)OperationFlag._NeedsBDDImport);
					Operation o = new Operation(j);


					try
					{
						o.TraitementOperation(tt, Environment, SqlConnection);
					}
					catch (Exception e)
					{
						tt.Logs.Error(e);
						((RepDaemon)Environment.Daemon).SaveOperationErr(tt, j, Environment, SqlConnection, e);
						// After the error is saved, the exception is rethrown so the caller counts
						// this operation as failed.
						throw;
					}
				}
			}
		}

		public static int RepostAllOperations(ProgressTraitment PostOpTraitment, RepEnvironment Environment, DbConnection SqlConnection, StringBuilder ErrLog)
		{
			int NbErrors = 0;

			using (PostOpTraitment.LogDoing("Repassage des opérations en erreur"))
			{
				bool NeedZeDelock = false;

				// Without a connection from the caller, one is taken from the pool and released in
				// the finally block, including on the early return below.
				if (SqlConnection == null)
				{
					NeedZeDelock = true;
					SqlConnection = Environment.Daemon.SqlPool.GetConnection(PostOpTraitment, -1);
				}

				try
				{
					ulong[] ol = null;
					try
					{
						// Ids are ordered by priority and then by oa, so reposting follows that
						// order.
						ol = OpIdUtils.GetFromBase(PostOpTraitment, Environment.Daemon.SqlPool, SqlConnection, "(flag&" + Convert.ToString(Convert.ToInt16(OperationFlag._NeedsBDDImport)) + ") > 0 ORDER BY priority, oa ASC");
					}
					catch (Exception e)
					{
						throw new Exception(LoadPack.Translate("Erreur à la recherche des opérations en erreur"), e);
					}
					if (ol == null || ol.Length == 0)
					{
						ErrLog.AppendLine(LoadPack.Translate("Aucune opération en erreur!"));
						return 0;
					}

					using (ContexteReplicateur ct_upd = new ContexteReplicateur(PostOpTraitment, Environment, SqlConnection))
					{
						// On commence par corriger les noms des colonnes dans les UPDATE pour que le repost fonctionne.
						ct_upd.SendToReplicateur(new InstSQL("UPDATE operations SET instruction = replace(instruction, 'montantcadeaux', 'montant_cadeaux') WHERE flag = 1"), RepPriorities.Internal, JobTypes.Update);
					}

					// On boucle et on repost
					foreach (ulong OperationId in ol)
					{
						try
						{
							RepostOperation(PostOpTraitment, Environment, SqlConnection, OperationId);
						}
						catch
						{
							// The header line is added only when the log is still empty, which
							// holds for the fresh builder passed by Run.
							if (ErrLog.Length == 0)
							{
								ErrLog.AppendLine(LoadPack.Translate("Les opérations suivantes présentent encore des erreurs : "));
							}

							ErrLog.Append(OpIdUtils.Format(OperationId));
							ErrLog.Append(", ");
							NbErrors++;
						}
					}

					// on rajoute un string vide sur la dernière ligne
					ErrLog.AppendLine();
					ErrLog.AppendLine("---");
					
					// Affiche à l'utilisatuer une petite phrase pour lui indiquer...
					string OpsResult = LoadPack.StringFormat("{0} opérations repostées, dont {1} présentent toujours des erreurs !", ol.Length, NbErrors);
					// Example: 10 operations reposted with 2 failures produce "10 opérations
					// repostées, dont 2 présentent toujours des erreurs !".
					ErrLog.AppendLine(OpsResult);
					PostOpTraitment.Logs.Info(OpsResult);
				}
				finally
				{
					if (NeedZeDelock)
					{
						Environment.Daemon.SqlPool.Delock(SqlConnection);
					}
				}
			}

			return NbErrors;
		}

		protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
		{
			OutArgs.IsError = false;

			RepDaemon RepParent = (RepDaemon)ctx.Daemon;
			StringBuilder errLog = new StringBuilder();
			RepostAllOperations(ctx.ProgressTraitment, ctx.RepEnvironment, ctx.SqlConnection, errLog);

			RepParent.RefreshQueueStats();
			OutArgs.Message = errLog.ToString();
		}
	}
}
