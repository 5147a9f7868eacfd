/*
 * Handles the "MAJVTE" command for logged-in sessions. Validation puts the packet data into the
 * argument array; execution borrows a SQL connection from the daemon's pool, reads that data as
 * ParameCaisse XML, runs MAJJournee's update and replies with the result as XML. The connection
 * goes back to the pool in a finally block even when the update throws. Any other exception is
 * logged and answered with ServerError and its message.
 */
using System;
using RepClient.RepMessaging;
using NetworkLayer.Comm;
using RepClient;
using RepCommon;
using TemplateObjet;
using System.Data;
using RepGestionBase.Replication;
using RepGestionSQL;
using norteRo.Metier.Mouvement;

namespace RepDaemon.Cmds
{
    class CmdMajVte : CmdGeneric
    {
        public override string GetQueryCmd()
        {
            return "MAJVTE";
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            try
            {
                // args[0] is cast to string in ExecuteQuery, so the packet data must be XML text.
                args = new object[] { ReceivedPacket.Data };// Données commandées.
            }
            catch
            {
                args = null;
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.CmdDataError);
            }
            // The data check runs first, so unreadable data gets CmdDataError even from a session
            // that is not logged in.
            if (!SessionData.bIsLoggued)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.CmdLogIn);
            return null;
        }

        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment,
              RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            RepDaemon repDaemon = (RepDaemon)slot.ParentDaemon;
            VNWPacket responsePacket=null;
            try
            {
                NoReturns answer;
                System.Data.Common.DbConnection connexion;

                try
                {
                    connexion = repDaemon.SqlPool.GetConnection(OperationTraitment);
                }
                catch 
                {
                    // Failing to get a connection answers UnavailableResources instead of
                    // ServerError, and nothing needs releasing.
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.UnavailableResources);
                }

                try
                {
                    var common = repDaemon.CreateEnvironment(slot);
                    MAJJournee cmd = new MAJJournee(OperationTraitment, common, connexion, SerializableXml<ParameCaisse>.LoadFromXML((string)args[0]));
                    answer = cmd.MettreAJour();
                }
                finally
                {
                    // release connection.
                    repDaemon.SqlPool.Delock(connexion);
                }

                // This is reached only if the update returned; an exception from MettreAJour skips
                // it and the queue invalidation.
                responsePacket = VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.CmdSucceded, answer.ToXml());

                // On invalide la réplication pour provoquer un envoi immédiat
                repDaemon.InvalidateQueue();

            }
            catch (Exception exc)
            {
                OperationTraitment.Logs.Error(exc);
                responsePacket = VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.ServerError, exc.Message);
            }
            
            return responsePacket;
        }
    }
}
