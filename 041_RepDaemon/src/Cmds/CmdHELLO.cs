/*
 * Handles the hello command, which the other commands here require before they run. ValidateQuery
 * splits the comma-separated payload, stores the first item as the slot's protocol version, and
 * collects later name="value" items as lowercased option pairs. ExecuteQuery sends informational
 * response lines, then either pre-activation details (daemon not installed) or reconnection
 * details (installed). It then sets compression and the network-sure flag on EndPointCaps, applies
 * the options, and finally marks the session as having said hello.
 */
using System;
using System.Collections.Generic;
using System.Text;

using NetworkLayer.Comm;
using TemplateObjet;
using RepClient.RepMessaging;
using LoadResources;
using System.Text.RegularExpressions;

namespace RepDaemon.Cmds
{
    class CmdHELLO : CmdGeneric
    {
        public override bool Cancelable { get { return false; } }

        public override VNWPacket ExecuteQuery(VNWSlot slot, 
            ProgressTraitment OperationTraitment,
            RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            // Return is set in both branches below and is the final status: ServiceInInstall when
            // not installed, OkReadyForCmds otherwise.
            VNWPacket Return = null;

            RepDaemon localDaemon = ((RepDaemon)slot.ParentDaemon);
            
            // Send Service name and version
            slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket, 
                (int)RepProtocol.OkCompleted, string.Format("Hello <{0}> ! ", slot.RemoteDNSName)));
            slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket, 
                (int)RepProtocol.OkCompleted,
                string.Format("I am : {0}, a Polaris Replication Service", localDaemon.Config.HostName)));
            // The allowed protocol number sent here is always 3.
            slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket, 
                (int)RepProtocol.OkCompleted, String.Format("Allowed Protocol : {0}", 3)));

            if (localDaemon.Installed == false)
            {
                // notificationSent keeps the Previous NUR line to at most one. The keeper file is
                // tried first, and the stored Old_NUR value only if the keeper sent nothing.
                bool notificationSent = false;
                // Answer with last NUR synchronized
                try
                {
                    // The path is built by plain concatenation, so LicencePath must already end
                    // with a directory separator. Any exception while loading or comparing is
                    // swallowed by the empty catch below.
                    IOLicence.IOLicenceKeeper lastLicenceKeeper =
                        IOLicence.IOLicenceKeeper.LoadFromDisk(localDaemon.Config.LicencePath + "keeper.xml");
                    if ((lastLicenceKeeper != null) && (localDaemon.Licence != null))
                    {
                        // The keeper's NUR is reported only when its licence ID matches the
                        // daemon's current licence.
                        if (lastLicenceKeeper.LicenceID == localDaemon.Licence.LicenceID)
                        {
                            slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket,
                                Convert.ToInt32(RepProtocol.OkCompleted), "Previous NUR:" + lastLicenceKeeper.NUR.ToString()));
                            notificationSent = true;
                        }
                    }
                }
                catch { }

                int previousNUR;
                // Old_NUR must parse as an int greater than zero. A missing, non-numeric or zero
                // value sends nothing.
                if ((notificationSent == false) &&
                    (int.TryParse(localDaemon.GetInternalValue(RepGestionBase.InternalDataTypes.Old_NUR, null),
                    out previousNUR) == true) &&
                    (previousNUR > 0))
                {
                    slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket,
                        Convert.ToInt32(RepProtocol.OkCompleted), "Previous NUR:" + previousNUR.ToString()));
                    notificationSent = true;
                }

                // Envoi du MagicNumber
                slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket,
                        Convert.ToInt32(RepProtocol.OkCompleted), "Magic ID:" + localDaemon.Environment.GetMagicNumber()));

                // Send Pre-Activation Code
                Return = VNWPacket.BuildResponse(ReceivedPacket,
                    Convert.ToInt32(RepProtocol.ServiceInInstall),
                    LoadPack.Translate(slot.SlotCulture, LoadPack.Translate(slot.SlotCulture,
                    "En attente d'activation, pas de requêtes possibles !")));
            }
            else
            {
                // Reconnection details are sent only while NextReconnectionDate is still in the
                // future in UTC. The date is sent in local time with invariant formatting. The
                // last error text is UTF-8 encoded and then base64 encoded, so any characters in
                // it travel as plain base64 text.
                if ((localDaemon.Synchronoton != null) &&
                    (localDaemon.Synchronoton.NextReconnectionDate > DateTime.UtcNow))
                {
                    slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket,
                        Convert.ToInt32(RepProtocol.OkCompleted),
                        "reconnect_date:" + localDaemon.Synchronoton.NextReconnectionDate.ToLocalTime().ToString(
                            System.Globalization.CultureInfo.InvariantCulture)));

                    slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket,
                        Convert.ToInt32(RepProtocol.OkCompleted),
                        "reconnect_last_err:" + Convert.ToBase64String(Encoding.UTF8.GetBytes(
                        localDaemon.Synchronoton.LastConnectError))));
                }

                Return = VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.OkReadyForCmds,
                    LoadPack.Translate(slot.SlotCulture, LoadPack.Translate(slot.SlotCulture,
                    "Prêt pour accepter des requêtes !")));
          
            }

            // A threshold of 2048 enables zipping, 0 disables it. A client option below can only
            // turn zipping off, never on.
            if (localDaemon.Config.RemoteConfiguration.EnableZipping)
                slot.EndPointCaps.SupportZipping = 2048; // on compressera au dessus de 2048
            else
                slot.EndPointCaps.SupportZipping = 0; // pas de compression...

            // on accepte les options externes passées...
            if ((args != null) && (args.Length > 0))
            {
                // args[0] is the KeyValuePair array built by ValidateQuery. Names and values are
                // already lowercased, so zipping="DISABLE" also matches.
                foreach (KeyValuePair<String, String> helloProtocolOption
                    in (KeyValuePair<String, String>[])args[0])
                { // ici on deduit les parametres et les applique à l'endpoint du slot
                    if ((helloProtocolOption.Key == "zipping") && (helloProtocolOption.Value == "disable"))
                        slot.EndPointCaps.SupportZipping = 0; // disable Zipping...    
                }
            }

            // Every hello resets IsNetworkSure to false. CmdUSERINFOS derives SureLink from this
            // flag.
            slot.EndPointCaps.IsNetworkSure = false;

            // Set last, after all packets have gone out. CmdCHECKKEY, CmdDESKEY and CmdREPLOGIN
            // refuse to run until this flag is true.
            SessionData.bHaveHellowed = true;
            
            return Return;
        }

        public override String GetQueryCmd()
        {
            return "hello";
        }

        /// <summary>
        /// Matches one whole option such as zipping="disable": the name is letters only, the value
        /// is non-empty and contains no quote, and matching is case-insensitive.
        /// </summary>
        private Regex _HelloProtocolOptionsRegEx = new Regex(
            "^(?<name>[a-z]+)=\"(?<value>[^\"]+)\"$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            VNWPacket Return = null;
            args = null;

            // An empty payload skips parsing entirely. The protocol version is left unchanged and
            // args stays null.
            if (ReceivedPacket.Data != "")
            {
                List<KeyValuePair<String, String>> protocolOptions = new List<KeyValuePair<String,String>>();
                try
                {
                    String[] allHelloParams = ReceivedPacket.Data.Split(new char[]{','});
                    if (allHelloParams.Length > 0)
                    {
                        int iParams = 0;
                        foreach (var helloParam in allHelloParams)
                        {
                            // The first item must convert to an integer; otherwise Convert.ToInt32
                            // throws and the catch answers ReqParamsError. Example: "3,
                            // zipping=\"disable\"" sets version 3 and yields one option, (zipping,
                            // disable).
                            if (iParams == 0)
                                slot.EndPointCaps.ProtocolVersion = Convert.ToInt32(helloParam);
                            else
                            {
                                // Items that do not match the option pattern are ignored without
                                // error.
                                foreach (var helloOpt in _HelloProtocolOptionsRegEx.Matches(helloParam.Trim()))
                                    protocolOptions.Add(
                                        new KeyValuePair<string, string>((helloOpt as Match).Groups["name"].Value.ToLower(),
                                        (helloOpt as Match).Groups["value"].Value.ToLower()));
                            }
                            iParams += 1;
                        }
                    }

                    // args is set only when at least one option was recognised, which is why
                    // ExecuteQuery checks it for null.
                    if (protocolOptions.Count > 0)
                        args = new object[] { protocolOptions.ToArray() };
                }
                catch
                {
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ReqParamsError);
                }
            }

            return Return;
        }
    }
}
