/*
 * Answers the bandwidthtest command, which lets a logged-in client measure throughput and check
 * payload integrity. ValidateQuery only admits sessions whose bIsLoggued flag is set. ExecuteQuery
 * then picks a mode from the prefix of the packet data. receive and send move bulk data one way,
 * while receivecontrol and sendcontrol return an IOLicence.Md5Hash hex digest so the client can
 * compare what crossed the link. Any other data yields SYNTAXERR.
 */
using System;
using System.Linq;
using System.Text;
using NetworkLayer;
using NetworkLayer.Comm;

namespace RepDaemon.Cmds
{
    class CmdBANDWITHTEST : CmdGeneric
    {
        public override bool Cancelable
        {
            get { return true; }
        }

        public override VNWPacket ExecuteQuery(VNWSlot slot, TemplateObjet.ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            // Each prefix ends in a space, so "receivecontrol x" never matches "receive " and the
            // order of these tests does not matter.
            if (ReceivedPacket.Data.StartsWith("receive "))
            {
                return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.OK);
            }
            if (ReceivedPacket.Data.StartsWith("send "))
            {
                // The count is the text after the prefix, and non-numeric text makes
                // Convert.ToInt32 throw. Example: "send 5" gives a body of five asterisks, but
                // "send 0" still gives one, since PadLeft never shortens the string.
                int iNumberOfPackets = Convert.ToInt32(ReceivedPacket.Data.Replace("send ", ""));
                VNWPacket retPacket = VNWPacket.BuildResponse(ReceivedPacket, RepClient.RepMessaging.RepProtocol.OK, "*".PadLeft(iNumberOfPackets, '*'));
                retPacket.SetZipping(VNWZipping.NotZipped);
                retPacket.SetEncryption(VNWCrypting.NoEncryption);
                return retPacket;
            }
            if (ReceivedPacket.Data.StartsWith("receivecontrol "))
            {
                string strToControl = ReceivedPacket.Data.Substring("receivecontrol ".Length);
                return VNWPacket.BuildResponse(ReceivedPacket, RepClient.RepMessaging.RepProtocol.OK, IOLicence.Md5Hash.HexaHash(Encoding.ASCII.GetBytes(strToControl)));
            }
            if (ReceivedPacket.Data.StartsWith("sendcontrol "))
            {
                StringBuilder bufferResponse = new StringBuilder();
                // Builds 400000 characters cycling 0 to 9 and sends them first as a separate
                // RETURNFILE packet. The final OK reply carries the hex hash of the same text.
                for (int i = 0; i < 400000; i++ )
                    bufferResponse.Append((i % 10).ToString());
                VNWPacket outPacket = VNWPacket.BuildResponse(ReceivedPacket, RepClient.RepMessaging.RepProtocol.RETURNFILE, bufferResponse.ToString());
                outPacket.SetEncryption(VNWCrypting.NoEncryption);
                outPacket.SetZipping(VNWZipping.NotZipped);

                slot.SendPacket(OperationTraitment, outPacket);

                return VNWPacket.BuildResponse(ReceivedPacket, RepClient.RepMessaging.RepProtocol.OK, IOLicence.Md5Hash.HexaHash(IOLicence.Md5Hash.Hash(bufferResponse.ToString())));
            }
            return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.SYNTAXERR);
        }

        public override string GetQueryCmd()
        {
            return "bandwidthtest";
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;
            if (!SessionData.bIsLoggued)
                return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.NOTAUTHORIZED);
            return null;
        }
    }
}
