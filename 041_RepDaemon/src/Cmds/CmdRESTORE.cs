/*
 * Handles the restore command, which restores the database from a file in the zone directory.
 * ValidateQuery runs only on the master daemon and requires KEY_BACKUP. It also accepts a session
 * that is not logged in when that session is in Urgency maintenance mode, and it resolves the
 * packet data to an existing file under ZonePath. ExecuteQuery warns the terminal, waits, replies
 * REPOK and kicks the slot, then runs RestoreBdd.Restore and invalidates the cron table.
 */
using RepClient.RepMessaging;
using RepCommon;
using IOLicence;
using NetworkLayer.Comm;
using System;
using RepCommon.Utilitaires;
using RepClient.Constantes;
using RepDaemon.Utilitaires;
using TemplateObjet;

namespace RepDaemon.Cmds
{
	class CmdRESTORE : CmdGeneric
	{
		#region CmdGeneric Membres

		public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
		{
			RepDaemon Parent = (RepDaemon) slot.ParentDaemon;

			using (OperationTraitment.LogDoing("Restauration d'une base de données ordonnée par {0}", SessionData.SessionName))
			{
				try
				{
					// The BDDUNPACK notice goes out first, so the terminal knows a restore is
					// starting before it is disconnected.
					slot.SendPacket(OperationTraitment, VNWPacket.BuildNotice("MSG", "BDDUNPACK"));
                    string SavingFile = (string)args[0];

                    using (OperationTraitment.Doing("Déconnexion du terminal"))
                    {
                        OperationTraitment.CancelableSleep(5000);

                        // The reply is sent on the slot before the kick because the slot is gone
                        // once KickSlot runs.
                        slot.SendPacket(OperationTraitment, GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPOK));
                        Parent.KickSlot(OperationTraitment, RepBrokeReason.BROKE_DURING_RESTORE, slot);
                    }

                    try
					{
						// A restore failure is only logged, since the terminal has already been
						// told REPOK. The cron table is invalidated only after a successful
						// restore.
						RestoreBdd.Restore(OperationTraitment, Parent, SavingFile, RestoreBdd.RestoreTypes.Standard, false);
						Parent.CronTabExe.InvalidateCronTab();
					}
					catch (Exception ex)
					{
						OperationTraitment.Logs.Error(ex);
					}
				}
				catch (Exception ex)
				{
					OperationTraitment.Logs.Error(ex);
					// This path is reached only when the notice, the wait, the reply or the kick
					// throws.
					return VNWPacket.BuildResponse(ReceivedPacket, (int) RepProtocol.ERROR, LoadResources.LoadPack.StringLangFormat(slot.SlotCulture, "Erreur à la restauration de la base : {0} !", ex.Message));
				}
				// Returns null because the response was already sent on the slot.
				return null;
			}
		}

		public override string GetQueryCmd()
		{
			return "restore";
		}

		public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
		{
			args = null;

			// An Urgency maintenance session passes this check without login, but it must still
			// hold KEY_BACKUP below.
			if (!SessionData.bIsLoggued && SessionData.MaintenanceMode != RepSessionData.TypeMaintenance.Urgency)
				return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPNOTLOGGED);

			if (!((RepDaemon) slot.ParentDaemon).Config.IsMasterRep)
				return VNWPacket.BuildResponse(ReceivedPacket, (int) RepProtocol.ERROR, LoadResources.LoadPack.Translate(slot.SlotCulture, "La restauration n'est faisable que sur le service de réplication superviseur principal !"));

			if (!SessionData.UserRights.ContainsAll(CSTRights.KEY_BACKUP))
				return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPNOTLOGGED);

			string SavingFile;

			//Cmd Param
			if (ReceivedPacket.Data != "")
			{
				// The packet data is a path relative to ZonePath and is appended without adding a
				// separator.
				SavingFile = ((RepDaemon) (slot.ParentDaemon)).Config.ZonePath + ReceivedPacket.Data;

				// A path containing "..", "~/" or "~\\", or naming a file that does not exist, is
				// answered REPUNKNOWNFILE.
				if (SavingFile.IndexOf("..") < 0 && SavingFile.IndexOf("~/") < 0 && SavingFile.IndexOf("~\\") < 0 && System.IO.File.Exists(SavingFile))
				{
					args = new object[] {SavingFile};
					return null;
				}
				else
					return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPUNKNOWNFILE);
			}
			else
				return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPSYNTAX);
		}

		#endregion CmdGeneric Membres
	}
}
