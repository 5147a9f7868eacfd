/*
 * Handles the "modeecole" client command, which turns the register's school mode on ("isolate") or
 * off ("reset"). ValidateQuery checks that the session is logged in and holds the sales right,
 * then splits the packet data into arguments. ExecuteQuery reads the first argument and calls the
 * daemon's activate or deactivate method inside a context opened for the session's profile. The
 * daemon's ModeEcoleCaisse flag decides whether a request is accepted: activating twice, or
 * resetting while off, answers EXCEPTION_RAISED.
 */
using System;

using TemplateObjet;
using NetworkLayer.Comm;
using RepClient.RepMessaging;

namespace RepDaemon.Cmds
{
    /// <summary>
    /// Commande de gestion du mode école (caisse)
    /// </summary>
    class CmdMODEECOLE : CmdGeneric
    {
        /// <summary>
        /// Commande cliente associée
        /// </summary>
        /// <returns></returns>
        public override string GetQueryCmd()
        {
            return "modeecole";
        }

        /// <summary>
        /// Validation de la demande
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="SessionData"></param>
        /// <param name="ReceivedPacket"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;

            // Both an unlogged session and a logged one without the App_Ventes right get the same
            // NOT_LOGGUED answer, so the client cannot tell the two cases apart.
            if (!SessionData.bIsLoggued || !SessionData.UserRights.ContainsAll(new IOLicence.CSTRights[] { IOLicence.CSTRights.App_Ventes }) )
                return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.NOT_LOGGUED);

            // On the rejection path args stays null; here it receives every field separated by
            // QueryStdSep, and only args[0] is read later.
            args = ReceivedPacket.Data.Split(QueryStdSep);
            return null;
        }

        /// <summary>
        /// Execution de la commande
        /// </summary>
        /// <param name="slot">Slot client</param>
        /// <param name="OperationTraitment">Traitement associé</param>
        /// <param name="SessionData">Données de la session cliente</param>
        /// <param name="ReceivedPacket">Paquet reçu</param>
        /// <param name="args">arguemnts</param>
        /// <returns>Reponse</returns>
        public override VNWPacket ExecuteQuery(VNWSlot slot, TemplateObjet.ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            RepDaemon daemon = (RepDaemon)slot.ParentDaemon;

            // The profile number comes from SessionData.TA when it is set, otherwise null is
            // passed.
            using (var ctx = daemon.CreateContext(OperationTraitment, SessionData.TA?.NoProfil))
            {
                // An isolated daemon answers as if the command did not exist, before any argument
                // is looked at.
                if (daemon.IsIsolated)
                    return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.COMMAND_NOT_KNOW);

                // The action is matched without case, so "ISOLATE" and "isolate" take the same
                // branch; any other word gives INVALID_ARGS.
                switch(((string)args[0]).ToLower())
                {
                    case "isolate":
                        // Activation is refused when school mode is already on, rather than being
                        // run a second time.
                        if (daemon.ModeEcoleCaisse)
                            return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.EXCEPTION_RAISED);

                        OperationTraitment.Logs.Info("Demande de mode école (caisse)...");

                        daemon.ModeEcoleActive(ctx);

                        break;

                    case "reset":
                        if (!daemon.ModeEcoleCaisse)
                            return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.EXCEPTION_RAISED);

                        OperationTraitment.Logs.Info("Demande de sortie du mode école (caisse)...");

                        daemon.ModeEcoleDesactive(ctx);
                        break;

                    default:
                        return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.INVALID_ARGS);
                }
            }

            // Reached only after one of the two branches has run; the context is already disposed
            // when the success packet is built.
            return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.SUCCESS);
        }
    }
}
