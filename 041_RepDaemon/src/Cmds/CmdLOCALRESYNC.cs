/*
 * Handles the "localresync" command for a replication service that is not the supervisor.
 * ValidateQuery lets any request whose data contains "check" through without login, and requires a
 * logged-in user with manager rights for all other requests. For a check, ExecuteQuery reads the
 * DB_MAINTENANCE internal value; if it is "1", it resets it to "0", sets the daemon to stop after
 * the backlog is sent and starts the SendReliquatRetard sync step. Without "check", it only
 * schedules that step, and only when the supervisor link is connected.
 */
using System;
using IOLicence;
using LoadResources;
using NetworkLayer.Comm;
using RepClient.RepMessaging;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Cmds
{
	class CmdLOCALRESYNC : CmdGeneric
	{
		public override bool Cancelable => true;

		public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
		{
			RepDaemon daemon = ((RepDaemon) slot.ParentDaemon);

			try
			{
				// A supervisor holds the reference base itself, so it refuses; the exception
				// becomes a 500 reply in the catch below.
				if (daemon.Config.IsMasterRep)
					throw new Exception(LoadPack.Translate("Le service de réplication superviseur (TLR) ne peut pas être mis à jour par rapport à son parent puisqu'il contient lui même la base de référence !"));

				if (args.Length > 0 && (string)args[0] == "check")
				{
					System.Data.Common.DbConnection connection = daemon.SqlPool.GetConnection(OperationTraitment, -1);
					try
					{
						// The flag is reset to "0" as soon as it is seen, so one planned resync is
						// picked up by one check only; any other value gives 504.
						if (daemon.SqlPool.GetInternalDataValue(OperationTraitment, connection, SqlConnectionsPool.InternalDataTypes.DB_MAINTENANCE, "") == "1")
						{
							OperationTraitment.Logs.Info("Reprise de la base du parent");
							daemon.StopAfterReliquatSended = true;
							daemon.SyncInProgress = RepDaemon.SyncBddStep.SendReliquatRetard;
							daemon.SqlPool.SetInternalDataValue(OperationTraitment, connection, SqlConnectionsPool.InternalDataTypes.DB_MAINTENANCE, "0");
							return VNWPacket.BuildResponse(ReceivedPacket, 250, "OK");
						}
						else
						{
							return VNWPacket.BuildResponse(ReceivedPacket, 504, LoadPack.Translate("Aucune resynchronisation prévue !"));
						}
					}
					finally
					{
						// The pooled connection goes back to the pool on every path, including
						// both returns above.
						daemon.SqlPool.Delock(connection);
					}
				}

				// Scheduling needs a connected Synchronoton; a null or disconnected one gives a
				// 500 reply.
				if (daemon.Synchronoton == null || !daemon.Synchronoton.Connected)
					throw new Exception(LoadPack.Translate("La synchronisation avec le service superviseur a été annulée, le service concerné n'est pas en ligne !"));
				OperationTraitment.Logs.Info("Resynchronisation base sur celle du parent planifiée !");
				daemon.SyncInProgress = RepDaemon.SyncBddStep.SendReliquatRetard;
			}
			catch (Exception ex)
			{
				return VNWPacket.BuildResponse(ReceivedPacket, 500, ex.Message);
			}

			// Only the scheduling path reaches here, and it always answers SERVICE_IS_STOPPING.
			return GetResponsePacket(slot, ReceivedPacket, RepProtocol.SERVICE_IS_STOPPING);
		}

		public override string GetQueryCmd()
		{
			return "localresync";
		}

		public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
		{
			args = new object[1];
			// This is a substring test on the raw data, so any payload containing "check" takes
			// the check branch and skips the login and rights tests.
			if (ReceivedPacket.Data.Contains("check"))
			{
				args[0] = "check";
			}
			else
			{
				if (!SessionData.bIsLoggued)
					return GetResponsePacket(slot, ReceivedPacket, RepProtocol.NOT_AUTORIZED);

				if (!SessionData.UserRights.ContainsAll(CSTRights.UR_MANAGER))
					return GetResponsePacket(slot, ReceivedPacket, RepProtocol.INVALID_USER);
			}

			// Null tells the caller the query is valid and args is filled; a non-null packet is
			// sent back as the refusal.
			return null;
		}
	}
}
