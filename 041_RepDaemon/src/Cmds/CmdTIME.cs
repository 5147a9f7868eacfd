/*
 * Replies to "time" with a 200 packet holding the server's current UTC time as DateTime ticks
 * written in decimal, followed by the OK reply. The command is not cancelable and performs no
 * session checks.
 */
using System;
using NetworkLayer.Comm;
using LoadResources;
using RepClient.RepMessaging;
using TemplateObjet;

namespace RepDaemon.Cmds
{
    /// <summary>
    /// Renvoie l'heure UTC du serveur (en ticks)
    /// </summary>
    class CmdTIME : CmdGeneric
    {
        #region "not cancelable"
        /// <summary>
        /// specifique a cette commande.
        /// NE PAS INTERROMPRE
        /// </summary>
        public override bool Cancelable
        {
            get
            {
                // Returning false marks the command as one that must not be interrupted once it
                // has started.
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
            // Ticks count 100-nanosecond units from DateTime.MinValue, so a client can rebuild the
            // instant with new DateTime(ticks, DateTimeKind.Utc).
            slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket, 200, DateTime.UtcNow.Ticks.ToString()));
            // The data packet is sent first and the OK reply comes after it, so the client
            // receives the value before the completion code.
            return (GetResponsePacket(slot, ReceivedPacket, RepProtocol.CST_REP_OK));
        }
        #endregion

        #region GetQueryCmd
        public override string GetQueryCmd()
        {
            return ("time");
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
            return null;
        }
        #endregion
    }
}
