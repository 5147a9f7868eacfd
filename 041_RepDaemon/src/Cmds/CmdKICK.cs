/*
 * Disconnects another client's slot on the request of an administrator. ValidateQuery lets through
 * only logged-in sessions holding every admin right, and it parses the whole packet data as one
 * slot id. ExecuteQuery looks that id up on the parent daemon and, when a slot is found, asks the
 * RepDaemon to kick it with the "kicked" broke reason. Both outcomes answer with code 250; only
 * the translated text tells the client whether someone was actually disconnected.
 */
using System;
using NetworkLayer.Comm;
using logger;
using IOLicence;
using RepKeys;
using RepClient.RepMessaging;
using RepClient.Constantes;
using LoadResources;
using TemplateObjet;

namespace RepDaemon.Cmds
{
    /// <summary>
    /// DÃ©connecte le slot demandÃ©
    /// </summary>
    class CmdKICK : CmdGeneric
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
            VNWPacket retour;
            int i = 0;

            // The id is resolved among the slots of the daemon that owns the requesting slot. A
            // null result means no slot with that id is currently connected.
            VNWSlot SlotToKick = slot.ParentDaemon.FindSlotById((int)args[0]);

            if (SlotToKick != null)
            {
                (slot.ParentDaemon as RepDaemon).KickSlot(OperationTraitment, RepBrokeReason.CST_BROKEREASON_KICKED, SlotToKick);
                // i counts the slots that were kicked, so it can only be 0 or 1 here.
                i++;
            }

            // An id that matches no slot is still answered with 250, not with an error code.
            if (i == 0)
            {
                retour = VNWPacket.BuildResponse(ReceivedPacket, 250, LoadPack.Translate(slot.SlotCulture, "Aucun utilisateur correspondant trouvé en ligne !"));
            }
            else
            {
                retour = VNWPacket.BuildResponse(ReceivedPacket, 250, LoadPack.Translate(slot.SlotCulture, "L'utilisateur a été déconnecté !"));
            }

            return (retour);
        }
        #endregion

        #region GetQueryCmd
        public override string GetQueryCmd()
        {
            return ("kick");
        }
        #endregion

        #region ValidateQuery
        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;

            // The rights check runs before the data is parsed. A session that is not logged in, or
            // lacks any of the admin rights, gets NOTPERMISSION whatever it sent.
            if (!SessionData.bIsLoggued || !SessionData.UserRights.ContainsAll((IOLicence.CSTRights)CST_RIGHTS.CST_RIGHTS_ADMIN))
            {
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.CST_REP_NOTPERMISSION);
            }

            try
            {
                // The entire data must be an integer: "17" gives args {17}, while "17 x" or empty
                // data throws and produces the 405 reply.
                int i = Convert.ToInt32(ReceivedPacket.Data);
                args = new object[] { i };
            }
            catch
            {
                return (VNWPacket.BuildResponse(ReceivedPacket, 405, LoadPack.Translate(slot.SlotCulture, "Need slot id to disconnect !")));
            }

            return null;
        }
        #endregion
    }
}
