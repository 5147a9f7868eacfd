using System;
using System.Data.Common;
using NetworkLayer.Comm;
using RepClient.RepMessaging;
using RepCommon;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Cmds.Utils
{
    /// <summary>
    /// Puts a work in the service's queue (internalqueuedworks) to be run at a given time. Data is
    /// "&lt;execution date, UTC ticks&gt; &lt;RepQueuedWork XML&gt;"; the work's kind must be one
    /// declared with SerializableXml&lt;RepQueuedWork&gt;.AddInheritance (the update work...). The
    /// answer gives the number of the queued work.
    /// </summary>
    class CmdENQUEUE : CmdGeneric
    {
        public override string GetQueryCmd()
        {
            return "ENQUEUE";
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;
            if (!SessionData.bIsLoggued)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_LOGON);

            try
            {
                string[] parts = ReceivedPacket.Data.Split(QueryStdSep, 2);
                DateTime executionDate = new DateTime(Convert.ToInt64(parts[0]), DateTimeKind.Utc);
                RepQueuedWork work = SerializableXml<RepQueuedWork>.LoadFromXML(parts[1]);
                if (work == null)
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_BAD_PARAMETERS);
                args = new object[] { work, executionDate };
            }
            catch
            {
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_BAD_PARAMETERS);
            }
            return null;
        }

        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            RepDaemon Daemon = (RepDaemon)slot.ParentDaemon;
            RepQueuedWork work = (RepQueuedWork)args[0];

            DbConnection Connection;
            try { Connection = Daemon.SqlPool.GetConnection(OperationTraitment); }
            catch
            {
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_DATABASE);
            }
            try
            {
                using (var ctx = new ContexteReplicateur(OperationTraitment, Daemon.CreateEnvironment(slot), Connection))
                    Daemon.EnqueueWork(ctx, work, (DateTime)args[1]);
            }
            finally
            {
                Daemon.SqlPool.Delock(Connection);
            }

            // A work that refuses to be queued (OnEnqueue) is given no number.
            if (work.NoWork == 0)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.CmdRefused);
            return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.ACK_CMD, work.NoWork.ToString());
        }
    }
}
