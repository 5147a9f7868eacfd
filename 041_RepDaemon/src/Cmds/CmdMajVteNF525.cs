/*
 * Handles the "MajVteNF525" command, which updates sales from an XML payload loaded as
 * ParameCaisse. ValidateQuery does no parsing: it passes the raw packet text on as the single
 * argument and only checks the login. ExecuteQuery borrows a pooled database connection, runs
 * MAJJourneeNF525.MettreAJour in a replicator context and returns the resulting log info as XML.
 * On success it then invalidates the daemon queue; any failure becomes a code 500 answer carrying
 * the exception message.
 */
using System;
using System.Data.Common;

using RepGestionBase;

using NetworkLayer;
using NetworkLayer.Comm;

using TemplateObjet;
using TemplateObjet.API;
using RepClient.RepMessaging;

using RepCommon;

using piu_Ventes;

namespace RepDaemon.Cmds
{
    class CmdMajVteNF525 : CmdGeneric
    {
        #region Commande MajVteNF525 : Mettre à jour les ventes depuis un certficat NF25 

        /// <summary>
        /// Commande cliente associée
        /// </summary>
        /// <returns></returns>
        public override string GetQueryCmd()
        {
            return "MajVteNF525";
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
            try
            {
                //Aucun paramètre lu ici car la requête est non cohérente
                //On lit les paramètres depuis ExecuteQuery
                args = new object[] { ReceivedPacket.Data };
            }
            catch
            {
                args = null;
                return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.INVALID_ARGS);
            }

            // args is filled before this check, so a rejected request still carries it.
            if (!SessionData.bIsLoggued)
                return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.NOT_LOGGUED);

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

            VNWPacket response = null;
            try
            {
                DbConnection cnx = null;

                // A failure to obtain a connection is answered with CONNEXION_DB_FAILED, not
                // through the generic 500 path below.
                try
                { cnx = daemon.SqlPool.GetConnection(OperationTraitment); }
                catch
                { return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.CONNEXION_DB_FAILED); }

                ULogInfo info;
                // The finally block hands the connection back to the pool whether or not the
                // update or the XML loading throws.
                try
                {
                    ContexteReplicateur ctx = new ContexteReplicateur(OperationTraitment, daemon.CreateEnvironment(slot), cnx);
                    // If args[0] cannot be loaded as ParameCaisse, the exception reaches the outer
                    // catch and becomes a 500 answer with its message.
                    MAJJourneeNF525 journeeMaj = new MAJJourneeNF525(SerializableXml<ParameCaisse>.LoadFromXML((string)args[0]));

                    info = journeeMaj.MettreAJour(ctx);
                    
                }
                finally
                { daemon.SqlPool.Delock(cnx); }
                // Runs only when MettreAJour returned, so info is always assigned here, and only
                // after the connection is released.
                response = VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.SUCCESS, info.ToXml());

                // The queue is invalidated only on success; every error path returns before this
                // line.
                daemon.InvalidateQueue();
            }
            catch (Exception ex)
            {
                OperationTraitment.Logs.Error(ex);
                // A raw code of 500 is used here instead of a RepProtocol value.
                response = VNWPacket.BuildResponse(ReceivedPacket, 500, ex.Message);
            }

            return response;
        }
        #endregion
    }
}
