/*
 * Answers "querycache" for logged-in sessions with the latest modification dates across a list of
 * tables. ValidateQuery splits the data on spaces and commas into table names. ExecuteQuery looks
 * each name up, lowercased, in the daemon's CacheControler and keeps separate maxima for the ID,
 * LIB and OTHER dates. It then sends three 200 packets in that fixed order, each formatted as a
 * UTC SQL datetime, followed by the OK reply.
 */
using System;

using NetworkLayer.Comm;
using RepClient.RepMessaging;
using TemplateObjet;

namespace RepDaemon.Cmds
{
    /// <summary>
    /// Renvoie les dates de derniÃ¨re modification du cache pour les tables demandÃ©es
    /// </summary>
    class CmdQUERYCACHE : CmdGeneric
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
            // new DateTime() is DateTime.MinValue, so any real date wins the comparisons below. If
            // no tables are requested, the result stays at that minimum.
            SqlModifiedDates Max = new SqlModifiedDates("");
            Max.Modified_ID_Date = new DateTime();
            Max.Modified_LIB_Date = new DateTime();
            Max.Modified_OTHER_Date = new DateTime();

            RepDaemon ld = slot.ParentDaemon as RepDaemon;

            foreach (string QTable in args)
            {
                // Names are lowercased before the lookup, so "Clients" and "clients" reach the
                // same entry.
                SqlModifiedDates sqlModifiedDates = ld.CacheControler[QTable.ToLower()];
                // Each date is maximised on its own. If table a has ID t3 and LIB t1, and table b
                // has ID t2 and LIB t4, with t1<t2<t3<t4, the reply is ID t3 and LIB t4, a pair no
                // single table holds.
                if (sqlModifiedDates.Modified_ID_Date > Max.Modified_ID_Date)
                    Max.Modified_ID_Date = sqlModifiedDates.Modified_ID_Date;
                if (sqlModifiedDates.Modified_LIB_Date > Max.Modified_LIB_Date)
                    Max.Modified_LIB_Date = sqlModifiedDates.Modified_LIB_Date;
                if (sqlModifiedDates.Modified_OTHER_Date > Max.Modified_OTHER_Date)
                    Max.Modified_OTHER_Date = sqlModifiedDates.Modified_OTHER_Date;
            }

            // The client tells the three values apart only by their order: ID first, then LIB,
            // then OTHER.
            slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket, 200, RepCommon.StringSQL.FormatSQLDateTime(Max.Modified_ID_Date.ToUniversalTime())));
            slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket, 200, RepCommon.StringSQL.FormatSQLDateTime(Max.Modified_LIB_Date.ToUniversalTime())));
            slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket, 200, RepCommon.StringSQL.FormatSQLDateTime(Max.Modified_OTHER_Date.ToUniversalTime())));
        
            return (GetResponsePacket(slot, ReceivedPacket, RepProtocol.CST_REP_OK));
        }
        #endregion

        #region GetQueryCmd
        public override string GetQueryCmd()
        {
            return ("querycache");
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

            if (!SessionData.bIsLoggued)
            {
                return (GetResponsePacket(slot, ReceivedPacket, RepProtocol.CST_REP_NOTPERMISSION));
            }

            // Adjacent separators produce empty names, so "a, b" becomes "a", "" and "b", and all
            // three go through the lookup.
            object[] convtab = ReceivedPacket.Data.Split(new char[] { ' ', ',' });
            args = convtab;

            return null;
        }

        #endregion
    }
}
