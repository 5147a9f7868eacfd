/*
 * Handles the checkkey command. After hello, the client sends a challenge string, and the daemon
 * answers it using the private key of its service certificate. ValidateQuery refuses calls made
 * before hello and empty payloads, and passes the raw packet data as the only argument.
 * ExecuteQuery resolves the challenge and sends two packets: a 200 response carrying the answer,
 * then the ready-for-commands status.
 */
using System;
using NetworkLayer.Comm;

using TemplateObjet;
using RepClient.RepMessaging;
using LoadResources;

namespace RepDaemon.Cmds
{
    class CmdCHECKKEY : CmdGeneric
    {
        public override bool Cancelable { get { return false; } }

        public override VNWPacket ExecuteQuery(VNWSlot slot, 
            ProgressTraitment OperationTraitment,
            RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 Cert = slot.ParentDaemon.ServiceCertificate;
            // Both certificate checks run before the try block. A daemon with no certificate, or
            // whose certificate has no private key, answers ProtocolError with a translated
            // message instead of throwing.
            if (Cert == null)
                return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.ProtocolError,
                    LoadPack.Translate(slot.SlotCulture, "Certificat serveur absent ?!"));
            if (Cert.PrivateKey == null)
                return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.ProtocolError,
                      LoadPack.Translate(slot.SlotCulture, "Certificat serveur incomplet ?!"));

            string strResponse = "";
            try
            {
                // Any exception while resolving, such as a malformed challenge, is caught. It is
                // reported as ProtocolError, and the exception message is appended to the text
                // before translation.
                strResponse = NetworkLayer.Utilitaires.VNWAuthChallengeResponse.ResolveChallenge((System.Security.Cryptography.RSACryptoServiceProvider)Cert.PrivateKey, (string)args[0]);
            }
            catch (Exception e)
            {
                return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.ProtocolError,
                    LoadPack.Translate(slot.SlotCulture, "Bad challenge (" + e.Message + ")!"));
            }

            // send response
            slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket, 200, strResponse));

            // The answer has already gone out as its own packet with code 200. This return value
            // is a second, separate status packet.
            return GetResponsePacket(slot, ReceivedPacket, RepProtocol.OkReadyForCmds);
        }

        public override String GetQueryCmd()
        {
            return "checkkey";
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            VNWPacket Return = null;
            args = null;

            // Hello must have been processed first. Otherwise HelloRequired is returned and args
            // stays null.
            if (SessionData.bHaveHellowed != true)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.HelloRequired);

            if (ReceivedPacket.Data.Length < 1)
                Return = VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.ReqParamsError,
                LoadPack.Translate(slot.SlotCulture, "Missing challenge!"));
            else
                args = new object[] { ReceivedPacket.Data };

            // Return stays null only when args was filled with the challenge text.
            return Return;
        }
    }
}
