/*
 * Runs one scheduled control action on the daemon's replication synchronizer, pausing or resuming
 * sending, receiving or both according to the configured control type. The context's daemon is
 * cast to RepDaemon, and each action passes the context's progress object to the matching
 * synchronizer calls. A missing synchronizer or an unrecognized control type ends the run with an
 * error flag and a translated message; any other outcome clears the message.
 */
using System;
using norroZo.Utilitaire;
using RepGestionBase;

using RepGestionBase.Utilitaire.TacheCron;
using static RepGestionBase.Utilitaire.TacheCron.CronArgsCtrlRep;

namespace RepDaemon.TachesCron
{
	/// <summary>
	/// Tâche de contrôle du réplicateur
	/// </summary>
	public class RepCtrl : CronTacheWithArgs<CronArgsCtrlRep>
    {
        protected override void Run(ContexteReplicateur ctx , CronTacheRunOutArgs OutArgs)
        {
            
            // Error starts cleared; only the two failure branches set it, and both return
            // immediately.
            OutArgs.IsError = false;
            // The cast throws if the context's daemon is not a RepDaemon.
            RepDaemon repCtrl = (RepDaemon)ctx.Daemon;

            if (repCtrl.Synchronoton != null)
            {
                switch (_Configuration.TypeCtrl)
                {
                    case TypeCtrlRep.PauseSend:
                        repCtrl.Synchronoton.PauseSending(ctx.ProgressTraitment);
                        break;

                    case TypeCtrlRep.PauseRecv:
                        repCtrl.Synchronoton.PauseReceiving(ctx.ProgressTraitment);
                        break;

                    case TypeCtrlRep.PauseRecvSend:
                        // Combined actions act on receiving first, then on sending.
                        repCtrl.Synchronoton.PauseReceiving(ctx.ProgressTraitment);
                        repCtrl.Synchronoton.PauseSending(ctx.ProgressTraitment);
                        break;

                    case TypeCtrlRep.ResumeRecv:
                        repCtrl.Synchronoton.ResumeReceiving(ctx.ProgressTraitment);
                        break;

                    case TypeCtrlRep.ResumeSend:
                        repCtrl.Synchronoton.ResumeSending(ctx.ProgressTraitment);
                        break;

                    case TypeCtrlRep.ResumeRecvSend:
                        repCtrl.Synchronoton.ResumeReceiving(ctx.ProgressTraitment);
                        repCtrl.Synchronoton.ResumeSending(ctx.ProgressTraitment);
                        break;

                    default:
                        OutArgs.IsError = true;
                        // The unrecognized control value is formatted into the error message.
                        OutArgs.Message = LoadResources.LoadPack.StringFormat("Action inconnue sur ce réplicateur ({0}) !", _Configuration.TypeCtrl);
                        return;
                }
            }
            else
            {
                OutArgs.IsError = true;
                OutArgs.Message = LoadResources.LoadPack.Translate("Ce service de réplication n'a pas de service superviseur, il n'est pas possible de contrôler la réplication ascendante car elle n'existe pas !"); 
                return;
            }
            // Reached only after a recognized action, so a successful run ends with an empty
            // message.
            OutArgs.Message = "";
        }
	}
}
