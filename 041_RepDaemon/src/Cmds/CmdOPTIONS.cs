/*
 * Lets a client switch protocol option flags on its own slot. ValidateQuery splits the data on
 * commas and keeps only items ending in "=0" or "=1"; the first item that doesn't match rejects
 * the whole request with BADINPUT. ExecuteQuery starts from the slot's current ProtocolFlags and
 * parses each name as a PacketOptions member. A trailing 0 clears that flag and a 1 sets it, and
 * the combined result is applied once through ChangeSlotProtocolOptions. An unknown name aborts
 * with 500 before anything is applied.
 */
using System;

using NetworkLayer.Comm;
using logger;
using IOLicence;
using LoadResources;
using TemplateObjet;
using RepClient.RepMessaging;

namespace RepDaemon.Cmds
{
    /// <summary>
    /// Options du protocole de communication
    /// </summary>
    class CmdOPTIONS : CmdGeneric
    {
        #region "not cancelable"
        /// <summary>
        /// specifique a cette commande.
        /// NE PAS INTERROMPRE
        /// </summary>
        public override bool Cancelable
        {
            // Returning false marks the command as one that must not be interrupted once it has
            // started.
            get
            {
                return false;
            }
        }
        #endregion

        #region ExecuteQuery
        /// <summary>
        /// ExÃ©cution de la demande
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="SessionData"></param>
        /// <param name="ReceivedPacket"></param>
        /// <param name="args"></param>
        /// <returns>RÃ©ponse correspondant Ã  la commande</returns>
        public override VNWPacket ExecuteQuery(
            VNWSlot slot,
            ProgressTraitment OperationTraitment,
            RepSessionData SessionData,
            VNWPacket ReceivedPacket,
            params object[] args
            )
        {
            // The flags are edited on this local copy and only reach the slot at the end, so a
            // list that fails halfway changes nothing.
            VNWCapabilities.PacketOptions Options = slot.EndPointCaps.ProtocolFlags;

            if (args != null && args.Length > 0)
            {
                foreach (string Option in args)
                {
                    try
                    {
                        // Dropping the last two characters strips the "=0" or "=1" suffix:
                        // "Name=1" is parsed as "Name". A parse failure lands in the catch below
                        // and returns 500 with the bare name.
                        VNWCapabilities.PacketOptions OptionDecode = (VNWCapabilities.PacketOptions)Enum.Parse(typeof(VNWCapabilities.PacketOptions), Option.Substring(0, Option.Length - 2));

                        // None cannot be toggled, so asking for it is answered like an unknown
                        // option.
                        if (OptionDecode == VNWCapabilities.PacketOptions.None)
                        {
                            return VNWPacket.BuildResponse(ReceivedPacket, 500,
                                LoadPack.Translate("Option de protocole inconnue !")
                                );
                        }
                        
                        // Validation guarantees that the last character is 0 or 1. Example:
                        // current flags A|B with item "B=0" leave A; item "C=1" would then give
                        // A|C.
                        if (Convert.ToInt32(Option.Substring(Option.Length - 1, 1)) == 0)
                        {                            
                            Options &= ~OptionDecode;
                        }
                        else
                        {
                            Options |= OptionDecode;
                        }
                    }
                    catch
                    {
                        return VNWPacket.BuildResponse(ReceivedPacket, 500,
                            LoadPack.StringLangFormat("Option de protocole {0} inconnue !", Option.Substring(0, Option.Length - 2))
                            );
                    }
                }
            }
            // This runs even when args is empty, in which case the slot's current flags are
            // re-applied unchanged.
            slot.ChangeSlotProtocolOptions(OperationTraitment, Options);

            return (GetResponsePacket(slot, ReceivedPacket, RepProtocol.CST_REP_OK));
        }
        #endregion

        #region GetQueryCmd
        public override string GetQueryCmd()
        {
            return "options";
        }
        #endregion

        #region ValidateQuery
        public override VNWPacket ValidateQuery(
            VNWSlot slot, 
            RepSessionData SessionData, 
            VNWPacket ReceivedPacket, 
            out object[] args
            )
        {
            args = null;
            System.Collections.Generic.List<string> ListDecode = new System.Collections.Generic.List<string>();
            string[] items;

            try
            {
                // Split always returns at least one item, so empty data yields one empty item.
                // That item fails the suffix test and produces BADINPUT.
                items = ReceivedPacket.Data.Split(',');
                if (items.Length != 0)
                {
                    foreach (string item in items)
                    {
                        string itemFormat = item.Trim();
                        // Items are trimmed before the test, so "A=1 , B=0" is accepted and stored
                        // as "A=1" and "B=0".
                        if (itemFormat.EndsWith("=0") || itemFormat.EndsWith("=1"))
                        {
                            ListDecode.Add(item.Trim());
                        }
                        else
                        {
                            // The first malformed item stops validation and leaves args null.
                            return GetResponsePacket(slot, ReceivedPacket, RepProtocol.CST_REP_BADINPUT);
                        }
                    }
                }
                
                args = ListDecode.ToArray();

                return null;
            }catch
            {
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.CST_REP_BADINPUT);
            }
        }
        #endregion
    }
}
