/*
 * Runs the daemon's database control routine on demand for the ctrlbase command. ValidateQuery
 * requires a completed hello and the Responsable right. ExecuteQuery then borrows a pooled
 * connection and passes it to ControlDb together with the users of both configured SQL server
 * URLs. It replies OK, or on any exception logs it and replies SERVERERROR.
 */
using System;
using NetworkLayer;
using NetworkLayer.Comm;
using RepDaemon.Threads;
using TemplateObjet;
using System.ServiceProcess;
using RepClient.RepMessaging;
using IOLicence;

namespace RepDaemon.Cmds.Utils
{
    class CmdCTRLBASE : CmdGeneric
    {
        public override bool Cancelable
        {
            get
            {
                return true;
            }
        }

        public override NetworkLayer.Comm.VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            RepDaemon daemon = (RepDaemon)slot.ParentDaemon;

            // GetConnection sits outside the try, so the finally's Delock only runs for a
            // connection actually taken from the pool, and it returns that connection on both
            // success and failure.
            System.Data.Common.DbConnection cn = daemon.SqlPool.GetConnection(OperationTraitment);
            try
            {
                daemon.ControlDb(OperationTraitment, daemon.SqlPool, cn, daemon.Config.SQLServerURL.User, daemon.Config.SQLServerROURL.User);
            }
            catch (Exception ex)
            {
                OperationTraitment.Logs.Error(ex);
                return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.SERVERERROR);
            }
            finally
            {
                daemon.SqlPool.Delock(cn);
            }

            return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.OK);
        }

        public override string GetQueryCmd()
        {
            return "ctrlbase";
        }

        public override NetworkLayer.Comm.VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;
            if (!SessionData.bHaveHellowed)
                return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.NOTHELLOWED);
            // A session lacking Responsable gets NOTLOGGEDIN rather than NOTHELLOWED, so the
            // client can tell it apart from one that skipped the hello.
            if (!SessionData.UserRights.ContainsAll(new CSTRights[] { CSTRights.Responsable }))
                return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.NOTLOGGEDIN);
            args = new object[] { ReceivedPacket.Data };
            return null;
        }

    }
}
