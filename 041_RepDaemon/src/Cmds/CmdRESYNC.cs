/*
 * Handles the resync command, which runs GeneralResync on a pooled database connection for the
 * requesting slot's environment. ValidateQuery requires login and CONF_REPLICAT_RESYNC.
 * ExecuteQuery answers REPORTBUSY when no connection can be taken and REPOK once the resync
 * returns.
 */
using RepClient.RepMessaging;
using RepCommon;
using RepGestionBase;
using IOLicence;
using NetworkLayer.Comm;
using System.Data.Common;
using RepCommon.Utilitaires;

namespace RepDaemon.Cmds
{
	class CmdRESYNC : CmdGeneric
	{
		#region CmdGeneric Membres

		public override VNWPacket ExecuteQuery(VNWSlot slot, TemplateObjet.ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
		{
			RepDaemon Parent = (RepDaemon) slot.ParentDaemon;
            DbConnection Cn;

            try
            {
                // Any exception from the pool is treated as busy, not as an error.
                Cn = Parent.SqlPool.GetConnection(OperationTraitment);
            }
            catch
            {
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPORTBUSY);
            }

            try
            {
                Parent.GeneralResync(OperationTraitment, Parent.CreateEnvironment(slot), Cn);
            }
            finally
            {
                // Delock runs in finally, so the connection goes back to the pool even when
                // GeneralResync throws. That exception then propagates to the caller instead of
                // producing REPOK.
                Parent.SqlPool.Delock(Cn);
            }

            return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPOK);
		}

		public override string GetQueryCmd()
		{
			return "resync";
		}

		public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
		{
			args = null;

			if (!SessionData.bIsLoggued)
				return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPNOTLOGGED);

			if (!SessionData.UserRights.ContainsAll(CSTRights.CONF_REPLICAT_RESYNC))
				return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPNOTALLOWED);

			return null;
		}

		#endregion CmdGeneric Membres
	}
}
