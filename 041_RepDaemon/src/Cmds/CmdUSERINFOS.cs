/*
 * Handles userinfos, which returns an XML description of the current session. ExecuteQuery fills a
 * RepConnectedUser from the session's user part, web session, link flags and session mode, then
 * serialises it. It sends the result encrypted unless the request data is exactly "force clear",
 * then sends the ready status. ValidateQuery only requires a logged-in session.
 */
using NetworkLayer.Comm;
using System;
using System.IO;

using TemplateObjet;
using RepClient.RepMessaging;
using EmbeddedHttpServer.Utils;

namespace RepDaemon.Cmds
{
    class CmdUSERINFOS : CmdGeneric
    {
        public override bool Cancelable { get { return false; } }

        public override VNWPacket ExecuteQuery(VNWSlot slot, 
            ProgressTraitment OperationTraitment,
            RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            RepConnectedUser UIData = new RepConnectedUser(slot);

            UIData.macHash = SessionData.macHash;

            // User fields are copied only when TA is set. CmdREPLOGIN resets TA to null for
            // replication logins.
            if (SessionData.TA != null)
            {
                UIData.ProfilToken = SessionData.TA.WorkingAs;
                UIData.Properties = SessionData.TA.ProfilProperties;
                if (SessionData.TA.UsedToken != null)
                    UIData.UsedToken = SessionData.TA.UsedToken.SaveToXml();
                UIData.Name = SessionData.TA.Username;
                UIData.ProfilIcon = SessionData.TA.ProfilIcon;
                UIData.Email = SessionData.TA.Email;
                UIData.StartPlugin = SessionData.TA.StartPlugin;
                UIData.MaintenanceId = SessionData.MaintenanceSessionId;
                UIData.MaintenanceLevelAccess = SessionData.MaintenanceLevelAccess;
            }
            // The null-conditional operator leaves WebSessionId null when the session has no web
            // session.
            UIData.WebSessionId = ((HttpSession)SessionData.WebSession)?.ID;

            // SureLink needs both a sure network, which every hello resets to false, and an
            // endpoint inside the LAN. SecurizedLink is true for any crypting method other than
            // NoCrypting.
            UIData.SureLink = slot.EndPointCaps.IsNetworkSure && (!slot.EndPointCaps.IsOutsideLAN);
            UIData.SecurizedLink = false;
            if (slot.EndPointCaps.CryptingMethod != VNWCryptingMethod.NoCrypting)
                UIData.SecurizedLink = true;

            // Client mode gives type FE, with profile number and read-only SQL server URL. Any
            // other mode is reported as REP, with the remote NUR that CmdREPLOGIN stored.
            if (((int)SessionData.SessionMode & (int)RepCommon.RepSessionModes.Client) > 0)
            {
                UIData.Type = "FE";
                UIData.No_Profil = SessionData.TA.NoProfil;
                UIData.Rights = SessionData.UserRights.SaveToString();
                UIData.BaseParams = ((RepDaemon)slot.ParentDaemon).Config.SQLServerROURL.ToString();
            }
            else
            {
                UIData.NUR = SessionData.Service.RemoteNUR;
                UIData.Type = "REP";
            }
            UIData.Rights = SessionData.UserRights.SaveToString();

            StringWriter sw = new StringWriter();
            UIData.SaveAsXML(sw);

            VNWPacket pktResponse = VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.OkCompleted, sw.ToString());
            // il arrive que cette information doit être envoyée en clair :(
            if (ReceivedPacket.Data != "force clear")
                pktResponse.SetEncryption(VNWCrypting.Encrypt);
            else
                pktResponse.SetEncryption(VNWCrypting.NoCrypt);

            try
            {
                slot.SendPacket(OperationTraitment, pktResponse);
            }
            catch (VNWPacketCryptMissingKeyException)
            {
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ProtocolInternalError);
            }

            return GetResponsePacket(slot, ReceivedPacket, RepProtocol.OkReadyForCmds);
        }

        public override String GetQueryCmd()
        {
            return "userinfos";
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;
            
            // Sessions that are not logged in get ProtocolAuthenticationRequired. Hello alone is
            // not enough.
            if (SessionData.bIsLoggued != true)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ProtocolAuthenticationRequired);

            return null;
        }
    }
}
