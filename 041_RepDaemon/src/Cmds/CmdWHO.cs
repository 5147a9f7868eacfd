/*
 * Lists connected users for the "who" command. It walks every slot of the daemon and keeps online
 * sessions that are FeLike or attached to a service, building a RepConnectedUser for each from its
 * session and TA data. The list is serialised to XML and sent as one CryptedOnly Compliant packet,
 * followed by CmdTerminatedOK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkLayer.Comm;
using TemplateObjet;
using RepCommon;
using RepCommon.Constantes;
using System.IO;
using LoadResources;
using IOLicence;
using RepClient;
using RepClient.RepMessaging;

namespace RepDaemon.Cmds
{
    class CmdWHO : CmdGeneric
    {
        #region Membres de CmdGeneric

        public override bool Cancelable
        {
            get { return false; }
        }

        public override NetworkLayer.Comm.VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            List<RepConnectedUser> list = new List<RepConnectedUser>();

            foreach (VNWSlot s in slot.ParentDaemon.Slots)
            {
                if (s.Online)
                {
                    RepSessionData session = s.ContextData as RepSessionData;

                    // Slots whose context is not a RepSessionData are skipped, as are sessions
                    // that are neither FeLike nor linked to a service.
                    if (session != null && ((session.SessionMode & RepSessionModes.FeLike) > 0 || session.Service != null))
                    {
                        RepConnectedUser user = new RepConnectedUser(s);
                        user.macHash = session.macHash;

                        RepSessionData.TAPart prt = session.TA;

                        // Without TA data, the profile, token, name and contact fields keep their
                        // default values.
                        if (prt != null)
                        {
                            user.ProfilToken = prt.WorkingAs;
                            user.Properties = prt.ProfilProperties;
                            if (prt.UsedToken != null)
                                user.UsedToken = prt.UsedToken.SaveToXml();
                            user.Name = prt.Username;
                            user.StartPlugin = prt.StartPlugin;
                            user.ProfilIcon = prt.ProfilIcon;
                            user.Email = prt.Email;
                        }

                        VNWCapabilities caps = ((VNWEndPoint)s).EndPointCaps;
                        // SureLink needs the listed slot's network to be sure and the requesting
                        // slot, not the listed one, to be inside the LAN.
                        user.SureLink = caps.IsNetworkSure & !((VNWEndPoint)slot).EndPointCaps.IsOutsideLAN;
                        user.SecurizedLink = false;
                        // Any crypting method other than ClearOnly counts as secured.
                        if (caps.CryptingMethod != VNWCryptingMethod.ClearOnly)
                            user.SecurizedLink = true;
                        // FeLike takes precedence when both conditions hold. Such users get type
                        // "FE", profile number, rights and the daemon's read-only SQL URL;
                        // otherwise the session has a service and is typed "REP" with its
                        // RemoteNUR.
                        if ((session.SessionMode & RepSessionModes.FeLike) > 0)
                        {

                            user.Type = "FE";
                            if (prt != null)
                                user.No_Profil = prt.NoProfil;
                            user.Rights = session.UserRights.SaveToString();
                            user.BaseParams = ((RepDaemon)slot.ParentDaemon).Config.SQLServerROURL.ToString();
                        }
                        else
                        {

                            user.NUR = session.Service.RemoteNUR;
                            user.Type = "REP";
                        }

                        list.Add(user);
                    }
                }
            }

            RepConnectedUsers users = new RepConnectedUsers();
            users.Users = list.ToArray();
            StringWriter sw = new StringWriter();
            users.SaveAsXML(sw);
            VNWPacket response = VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.Compliant, sw.ToString());
            // The XML carries rights, saved tokens and email addresses; the packet is marked
            // CryptedOnly.
            response.SetEncryption(VNWCrypting.CryptedOnly);
            slot.SendPacket(response);
            return GetResponsePacket(slot, ReceivedPacket, RepProtocol.CmdTerminatedOK);
        }

        public override string GetQueryCmd()
        {
            return "who";
        }

        /// <summary>
        /// Accepts every request: no login or rights check is made before ExecuteQuery runs.
        /// </summary>
        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;
            return null;
        }

        #endregion
    }
}
