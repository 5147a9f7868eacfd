/*
 * Answers the "ping" command with a fixed 250 "PONG!" reply. The command is not cancelable, and it
 * accepts any data from any session without checking login or handshake state.
 */
using NetworkLayer.Comm;
using LoadResources;
using RepClient.RepMessaging;
using TemplateObjet;

namespace RepDaemon.Cmds
{
    /// <summary>
    /// Permet de noter cÃ´tÃ© serveur le PING Ã©ventuel (gÃ©rÃ© directement dans VNWEndPoint)
    /// </summary>
    class CmdPING : CmdGeneric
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
            // The arguments are ignored; the reply is built directly from the received packet.
            return (VNWPacket.BuildResponse(ReceivedPacket, 250, "PONG!"));
        }
        #endregion

        #region GetQueryCmd
        public override string GetQueryCmd()
        {
            return ("ping");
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
            // No session check is made, so even a client that hasn't said hello or logged in can
            // ping.
            args = null;

            return (null);
        }

        #endregion
    }
}
