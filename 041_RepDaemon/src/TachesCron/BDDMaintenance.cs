/*
 * Scheduled task that runs the daemon's database maintenance synchronously, blocking until the
 * asynchronous job finishes, then reports the elapsed time.
 */
using norroZo.Utilitaire;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionSQL;
using System.Data.Common;
using NetworkLayer.Utilitaires;
using LoadResources;

namespace RepDaemon.TachesCron
{
	public class BDDMaintenance : CronTache
	{
		public override string LogName => "maintenance";

		protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
		{
			OutArgs.IsError = false;

			VNWChrono chrono = new VNWChrono();
			chrono.Start();

			ctx.ProgressTraitment.Stats.ChangeToStep(0, 100);
			// WaitAll blocks this cron thread, and a failure inside the maintenance surfaces here
			// as an AggregateException.
			System.Threading.Tasks.Task.WaitAll(((RepDaemon)ctx.Daemon).DoBddMaintenanceAsync(ctx, true, true));

			chrono.Stop();

			OutArgs.Message = LoadPack.StringFormat("La maintenance de la base de données s'est déroulée sans erreur en {0}.", LoadPack.FormatDuration(chrono.ElapsedTime));
		}
	}
}
