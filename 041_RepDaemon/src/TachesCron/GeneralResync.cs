/*
 * Scheduled task that asks the daemon to start a general resync when the context holds every right
 * in CSTRights.DAEMONMAITRECAP, then reports that it was triggered.
 */
using norroZo.Utilitaire;
using RepGestionBase;
using RepGestionSQL;
using IOLicence;
using LoadResources;

namespace RepDaemon.TachesCron
{
	public class GeneralResync : CronTache
	{
		protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
		{
			OutArgs.IsError = false;

			// Missing rights abort the task with an exception before anything is started.
			if (!ctx.Rights.ContainsAll(CSTRights.DAEMONMAITRECAP))
			{
				throw new System.Exception(LoadPack.Translate("Vous n'avez pas les droits suffisants pour déclencher une resynchronisation générale !"));
			}

			var r_repdaemon = (RepDaemon)ctx.Daemon;
			r_repdaemon.GeneralResync(ctx.ProgressTraitment, ctx.RepEnvironment, ctx.SqlConnection);
			OutArgs.Message = LoadPack.Translate("La synchronisation générale a été déclenchée !");
		}

		void checkPertinence_DatasTraitment(RepGestionSQL.SQLDirectReader Reader, RepGestionSQL.SQLReaderResult SqlDataResult)
		{
			Reader.ContextReturnData = System.Convert.ToInt64(SqlDataResult.ScalarResult);
		}
	}
}
