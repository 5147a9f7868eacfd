/*
 * Handles the "intercept" command, which adds or removes the calling slot as a notice trigger on
 * the parent daemon. ValidateQuery answers INIT_NEEDED until the session has done its hello, then
 * ExecuteQuery reads the packet text and replies GENERIC_OK or INVALID_CMM_PARAMETERS.
 */
using System;
using NetworkLayer;
using RepClient.RepMessaging;
using NetworkLayer.Comm;
using TemplateObjet;
using RepGestionBase;
using System.Data.Common;
using Npgsql;

namespace RepDaemon.Cmds.Utils
{
    class CmdINTERCEPT : CmdGeneric
    {        
        public override bool Cancelable { get { return false; } }
        /// <summary>
        /// The trigger name is everything after the keyword and its space, so "ON abc" gives "abc";
        /// the match is case-sensitive, so "on abc" falls into the error branch.
        /// </summary>
        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            RepDaemon parent = slot.ParentDaemon as RepDaemon;

            // si on demande un intercept ON
            if (ReceivedPacket.Data.StartsWith("ON "))
            {                
                // on AJOUTE le trigger                
                parent.NoticesTriggersAdd(ReceivedPacket.Data.Substring(3), slot);
            }
            // si on demande un intercept OFF
            else if (ReceivedPacket.Data.StartsWith("OFF "))
            {
                // on RETIRE le trigger                
                parent.NoticesTriggersRemove(ReceivedPacket.Data.Substring(4), slot);
            }
            // s'il s'agit d'un autre paquet on renvoie une erreur
            else
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.INVALID_CMM_PARAMETERS);
            
            return GetResponsePacket(slot, ReceivedPacket, RepProtocol.GENERIC_OK);
        }

        #region CmdGeneric Members

        public override string GetQueryCmd()
        {
            return "intercept";
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            // As an out parameter, args must be set before the early return too.
            args = null;

            if (!SessionData.bHaveHellowed)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.INIT_NEEDED);

            // The raw packet text is the only argument.
            args = new object[] { ReceivedPacket.Data };
            return null;
        }

        #endregion
    }
}
