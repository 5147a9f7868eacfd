/*
 * Handles the deskey command, which switches the slot to encrypted transport using a key the
 * client sends encrypted for the daemon certificate. ValidateQuery accepts either "#(method)
 * base64", which names the crypting method, or plain base64, which implies Des. In both cases it
 * RSA-decrypts the key with the certificate's private key using PKCS#1 v1.5 padding (the false
 * argument). ExecuteQuery installs the method and key on the slot's EndPointCaps and checks that
 * crypting really became active. It then sends a SECURE_MODE notice before the ready status.
 */
using System;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using LoadResources;
using NetworkLayer.Comm;
using RepClient.RepMessaging;
using TemplateObjet;

namespace RepDaemon.Cmds
{
    class CmdDESKEY : CmdGeneric
    {
        public override bool Cancelable { get { return false; } }

        public override VNWPacket ExecuteQuery(VNWSlot slot, 
            ProgressTraitment OperationTraitment,
            RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            // args was built by ValidateQuery as a two-item array: the method, then the decrypted
            // key bytes.
            VNWCryptingMethod Method = (VNWCryptingMethod)args[0];

            byte[] DesKey = args[1] as byte[];
            if (DesKey == null)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ProtocolError);

            slot.EndPointCaps.SetCryptingMethod(Method, DesKey);

            // The method is read back after setting it. If it is still NoCrypting, the key was not
            // applied, and ProtocolError is returned without announcing secure mode.
            if (slot.EndPointCaps.CryptingMethod == VNWCryptingMethod.NoCrypting)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ProtocolError);

            slot.SendPacket(OperationTraitment, VNWPacket.BuildNotice("SECURE_MODE", "on"));

            return GetResponsePacket(slot, ReceivedPacket, RepProtocol.OkReadyForCmds);
        }

        public override String GetQueryCmd()
        {
            return "deskey";
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            VNWPacket Return = null;
            args = null;

            // Like the other session commands, deskey is refused until hello has marked the
            // session.
            if (SessionData.bHaveHellowed != true)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.HelloRequired);

            if (ReceivedPacket.DataSize > 0)
            {
                if (ReceivedPacket.Data.StartsWith("#("))
                {
                    // Example: "#(des) <base64>" gives method "des", which Enum.Parse reads
                    // case-insensitively, and the base64 text as key. The pattern is anchored at
                    // the start with no multiline option, so it yields at most one match.
                    Regex CryptMethodRegEx = new Regex("^\\#\\((?<method>[a-z0-9]+)\\)\\ (?<key>.*)", RegexOptions.IgnoreCase);
                    foreach (Match oneMatch in CryptMethodRegEx.Matches(ReceivedPacket.Data))
                    {
                        args = new object[]
                        {(VNWCryptingMethod)Enum.Parse(typeof(VNWCryptingMethod), oneMatch.Groups["method"].Value, true),
                        ((RSACryptoServiceProvider)slot.ParentDaemon.ServiceCertificate.PrivateKey).Decrypt(Convert.FromBase64String(oneMatch.Groups["key"].Value), false)};
                    }
                    // If the text starts with "#(" but does not match, for instance with no space
                    // after the closing parenthesis, args stays null and ProtocolSyntaxError is
                    // returned.
                    if (args == null)
                        Return = GetResponsePacket(slot, ReceivedPacket, RepProtocol.ProtocolSyntaxError);
                }
                else
                {
                    try
                    {
                        // Without a method prefix, the whole payload is taken as the base64 form
                        // of the encrypted key, and Des is assumed. Bad base64 or a failed
                        // decryption is logged as a warning and answered with ProtocolError.
                        byte[] DesKey = ((RSACryptoServiceProvider)slot.ParentDaemon.ServiceCertificate.PrivateKey).Decrypt(Convert.FromBase64String(ReceivedPacket.Data), false);
                        args = new object[] { VNWCryptingMethod.Des, DesKey };
                    }
                    catch (Exception e)
                    {
                        slot.Logs.Warning(e);
                        Return = VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.ProtocolError,
                            LoadPack.Translate(slot.SlotCulture, "Bad DES Key"));
                    }
                }
            }
            else
            {
                // An empty payload yields ReqParamsError.
                Return = VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.ReqParamsError,
                    LoadPack.Translate(slot.SlotCulture, "Missing DES Key"));
            }

            return Return;
        }
    }
}
