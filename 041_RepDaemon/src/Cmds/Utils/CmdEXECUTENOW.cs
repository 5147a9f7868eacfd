/*
 * Answers the executenow command by checking its argument against a single accepted value.
 * ValidateQuery only checks that the session has said hello, not that it is logged in, and passes
 * the raw data along as args. ExecuteQuery replies OK to the accepted argument without doing
 * further work, and any other argument gets RESOURCENOTREACHABLE.
 */
using NetworkLayer;
using NetworkLayer.Comm;
using RepDaemon.Threads;
using TemplateObjet;
using System.ServiceProcess;
using RepClient.RepMessaging;
using IOLicence;

namespace RepDaemon.Cmds.Utils
{
    class CmdEXECUTENOW : CmdGeneric
    {
        public override bool Cancelable
        {
            get
            {
                return false;
            }
        }

        public override NetworkLayer.Comm.VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            RepDaemon daemon = (RepDaemon)slot.ParentDaemon;

            string Arg = ReceivedPacket.Data;

            // The comparison is exact and case-sensitive, so an empty or differently cased
            // argument takes the else branch.
            if (Arg == "fianetsac")
            {
                // On reveille le daemon FIAnet SAC : this version of the service runs no FIAnet
                // SAC controller, so there is nothing to wake.
            }
            else
            {
                return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.RESOURCENOTREACHABLE);
            }

            return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.OK);
        }

        public override string GetQueryCmd()
        {
            return "executenow";
        }

        public override NetworkLayer.Comm.VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;
            if (!SessionData.bHaveHellowed)
                return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.NOTHELLOWED);
            args = new object[] { ReceivedPacket.Data };
            return null;
        }

    }
}
