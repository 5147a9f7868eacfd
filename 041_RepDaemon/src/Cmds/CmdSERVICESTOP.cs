/*
 * Schedules a shutdown of the daemon. ValidateQuery admits sessions holding every supervisor
 * right, and also any session whose endpoint network type is CST_VTNETP_ENDPOINT. It reads the
 * packet data as a delay and falls back to 30 when the data is not an integer. ExecuteQuery hands
 * that delay to PlanifyClose and answers OK.
 */
using System;

using NetworkLayer.Comm;
using IOLicence;
using RepKeys;
using LoadResources;
using RepGestionBase.Replication;
using logger;
using RepClient.RepMessaging;
using TemplateObjet;

namespace RepDaemon.Cmds
{
    /// <summary>
    /// ArrÃªt planifiÃ© du daemon !
    /// </summary>
    class CmdSERVICESTOP : CmdGeneric
    {
        #region ExecuteQuery
        /// <summary>
        /// ExÃ©cution de la demande
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="SessionData"></param>
        /// <param name="ReceivedPacket"></param>
        /// <param name="args"></param>
        /// <returns>RÃ©ponse correspondant Ã  la commande</returns>
        public override NetworkLayer.Comm.VNWPacket ExecuteQuery(
            VNWSlot slot,
            TemplateObjet.ProgressTraitment OperationTraitment,
            RepSessionData SessionData,
            VNWPacket ReceivedPacket,
            params object[] args
            )
        {
            RepDaemon ld = slot.ParentDaemon as RepDaemon;
            // The delay reaches PlanifyClose exactly as validation produced it.
            ld.PlanifyClose(OperationTraitment, (int)args[0]);

            return GetResponsePacket(slot, ReceivedPacket, RepProtocol.CST_REP_OK);
        }
        #endregion

        #region GetQueryCmd
        public override string GetQueryCmd()
        {
            return ("servicestop");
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

            // Missing rights alone do not refuse the request; it is refused only when the
            // connection is also not of the endpoint network type.
            if (!SessionData.bIsLoggued 
                || !SessionData.UserRights.ContainsAll((IOLicence.CSTRights)CST_RIGHTS.CST_RIGHTS_SUPERVISOR))
            {
                // Normalement, il ne peut pas faire cela Ã  distance si pas beau admin !!
                if (slot.EndPointCaps.TypeNetwork != VNWTypeNetPath.CST_VTNETP_ENDPOINT)
                {
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.CST_REP_NOTPERMISSION);
                }
            }

            try
            {
                // "120" gives 120, and an empty or non-numeric payload gives 30. Negative numbers
                // pass through as parsed.
                Int32 i = Convert.ToInt32(ReceivedPacket.Data);

                args = new object[] { i };
            }
            catch
            {
                args = new object[] { 30 };
            }

            return null;
        }
        #endregion
    }
}
