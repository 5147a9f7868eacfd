using System;
using RepGestionBase;
using RepDaemon.Utilitaires;
using norroZo.Utilitaire;
using LoadResources;
using TemplateObjet;

namespace RepDaemon.TachesCron
{
	/// <summary>
	/// Tâche CRON demandant la resynchronisation de la base sur le serveur parent
	/// </summary>
	/// <remarks>Le service du parent doit être démarré. La réplication sera démarrée automatiquement. Le service TLR à synchroniser va restourner les logs d'interruption de réplication. Le Parent va vérifier que le TLR n'est pas trop en retard. Si il n'est pas trop en retard, va attendre que le TLR ait fini de copier ses logs. Prépare le Backup. Le transfert de backup sera préparé. Après transfert il exécutera le restore. Le serveur TLR va ensuite envoyer tous les evts d'interruption générés précedemment, puis, il va vider sa queue d'attente, puis reprendra sa réplication.
	/// PENDANT TOUTE LA DUREE DE LA SYNCHRONISATION, LE TLR VA PRENDRE LE LEAD DE LA SYNCHRO
	/// </remarks>
	public class ResynchroBaseParent : norroZo.Utilitaire.CronTache
	{
		/// <summary>
		/// Only schedules the resync; the daemon performs the steps described above once its sync
		/// state changes.
		/// </summary>
		protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
		{
			OutArgs.IsError = false;
			RepDaemon daemonRep = (RepDaemon)ctx.Daemon;
			// A master replication server holds the reference base itself, so it has no parent to
			// resynchronise from and the task fails with an error.
			if(daemonRep.Config.IsMasterRep)
				throw new Exception(LoadPack.Translate("Le service de réplication superviseur (TLR) ne peut pas être mis à jour par rapport à son parent puisqu'il contient lui même la base de référence !"));

            ctx.Logs.Info("Resynchronisation base sur celle du parent planifiée !");
            // The resync starts by sending the delayed backlog, so the state is set to that first
            // step.
            daemonRep.SyncInProgress = RepDaemon.SyncBddStep.SendReliquatRetard;

			// An empty message together with IsError false reports a successful run.
			OutArgs.Message = "";
		}
	}
}
