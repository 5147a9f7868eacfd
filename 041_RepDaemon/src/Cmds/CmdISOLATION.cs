/*
 * Handles the isolation command, which puts the daemon into isolation or brings it back out.
 * ValidateQuery requires a logged-in session holding CONF_REPLICAT_ISOLATE and splits the packet
 * into words. ExecuteQuery builds a context for the session's profile and refuses everything while
 * ModeEcoleCaisse is set. It then dispatches on the first word: isolate and isolaterapide need the
 * daemon not yet isolated, while rejoin, reset and retry need it isolated and call IsolationRejoin
 * with Commit, Rollback or Retry. Reset and retry reply REPOK and kick the requesting slot before
 * rejoining.
 */
using RepClient.RepMessaging;
using RepCommon;
using IOLicence;
using NetworkLayer.Comm;
using RepCommon.Utilitaires;
using RepDaemon.Utilitaires;
using TemplateObjet;
using RepGestionBase;

namespace RepDaemon.Cmds
{
	class CmdISOLATION : CmdGeneric
	{
		#region CmdGeneric Membres

		public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
		{
			RepDaemon Parent = (RepDaemon) slot.ParentDaemon;

			// TA may be null, in which case a null profile is passed. The context is disposed on
			// every exit, including the early returns inside the using block.
			using (ContexteReplicateur Sc = Parent.CreateContext(OperationTraitment, SessionData.TA?.NoProfil))
			{
				if (Parent.ModeEcoleCaisse)
					return GetResponsePacket(slot, ReceivedPacket, RepProtocol.CMDFORBIDDEN);

				// Matching is case-insensitive. Extra words after the verb are ignored.
				switch (((string) args[0]).ToLower())
				{
					case "isolate":
						if (Parent.IsIsolated)
							return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPALREADYISOLATED);

						OperationTraitment.Logs.Info("Demande d'isolation...");

						Parent.IsolationIsolate(Sc);

						break;
					case "isolaterapide":
						if (Parent.IsIsolated)
							return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPALREADYISOLATED);

						OperationTraitment.Logs.Info("Demande d'isolation rapide...");

						Parent.IsolationIsolateRapide(Sc);

						break;
					case "rejoin":
						if (!Parent.IsIsolated)
							return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPNOTISOLATED);

						OperationTraitment.Logs.Info("Demande de sortie d'isolation en gardant les modifications...");

						Parent.IsolationRejoin(Sc, IsolationRejoinMethods.Commit);
						break;
					case "reset":
						if (!Parent.IsIsolated)
							return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPNOTISOLATED);

						OperationTraitment.Logs.Info("Demande de sortie d'isolation en annulant les modifications...");

						// Reset waits 5 seconds before replying, then 1 second after replying, so
						// that the terminal has its REPOK before the kick.
						OperationTraitment.CancelableSleep(5000);

						slot.SendPacket(OperationTraitment, GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPOK));
						OperationTraitment.CancelableSleep(1000);

						// The kick uses BROKE_DURING_RESTORE as its reason, the same reason used
						// by retry and by the restore command.
						Parent.KickSlot(OperationTraitment, RepClient.Constantes.RepBrokeReason.BROKE_DURING_RESTORE, slot);
                        //Le isolation rejoin doit s'exécuter après l'envoi du paquet au terminal, sinon ce dernier reçoit le paquet trop tard (il va recevoir une déconnexion ne voulant pas le reconnaitre isolé)
						Parent.IsolationRejoin(Sc, IsolationRejoinMethods.Rollback);
						break;
					case "retry":
						if (!Parent.IsIsolated)
							return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPNOTISOLATED);

						OperationTraitment.Logs.Info("Demande de d'annulation des modifications d'isolation...");
                        // Unlike reset, retry replies and kicks with no waits before rejoining
                        // with Retry.
                        slot.SendPacket(OperationTraitment, GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPOK));
						Parent.KickSlot(OperationTraitment, RepClient.Constantes.RepBrokeReason.BROKE_DURING_RESTORE, slot);

						Parent.IsolationRejoin(Sc, IsolationRejoinMethods.Retry);
						break;
					default:
						return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPSYNTAX);
				}
			}

			return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPOK);
		}

		public override string GetQueryCmd()
		{
			return "isolation";
		}

		public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
		{
			args = null;

			if (!SessionData.bIsLoggued || !SessionData.UserRights.ContainsAll(CSTRights.CONF_REPLICAT_ISOLATE))
				return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPNOTLOGGED);

			// Empty data splits into one empty word, which reaches the default case and yields
			// REPSYNTAX.
			args = ReceivedPacket.Data.Split(QueryStdSep);
			return null;
		}

		#endregion CmdGeneric Membres
	}
}
