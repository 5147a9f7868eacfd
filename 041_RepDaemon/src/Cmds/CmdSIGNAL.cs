/*
 * Handles the signal command. ValidateQuery requires a ManageRepOp session with a known remote
 * NUR. It then parses the data into a notice head, a session type and an optional filter.
 * ExecuteQuery passes the head and the filter to DoIt and answers OK, or SERV_BROKEN if anything
 * throws.
 */
using System;
using NetworkLayer.Comm;
using RepClient.RepMessaging;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet;

namespace RepDaemon.Cmds
{
    class CmdSIGNAL : CmdGeneric
    {
        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            try
            {
                var paren = (RepDaemon)slot.ParentDaemon;

                // Execution de la commande
                DoIt(OperationTraitment, paren, (string)args[0], (string)args[2]);
            }
            catch
            {
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.SERV_BROKEN);
            }
            return GetResponsePacket(slot, ReceivedPacket, RepProtocol.OK);
        }

        public static void DoIt(ProgressTraitment DoItTraitment, RepDaemon ParentRep, String NoticeHead, String NoticeMsg)
        {
        }

        public override string GetQueryCmd()
        {
            return "signal";
        }

        static object[] GetArgs(String ArgumentLine)
        {
            // The data splits into at most three fields, and the third keeps any further
            // separators. With fewer than two fields, fields[1] throws and ValidateQuery answers
            // FORBIDDEN; a missing third field becomes an empty string.
            var fields = ArgumentLine.Split(QueryStdSep, 3);
            var benotified = "";
            if (fields.Length > 2) {
                benotified = fields[2];
            }
            // The second field is parsed case-insensitively as SessionType, with each comma
            // widened to ", " so that a list such as A,B is read as combined names; an unknown
            // name throws and ends in FORBIDDEN.
            return new object[] {
                fields[0], // noticehead
                Enum.Parse(typeof(RepCommon.Utilitaires.SessionType), fields[1].Replace(",", ", "), true),
                benotified    // filter
            };
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;
            // Il faut être identifié par le serveur REP et avoir le pouvoir
            if (((int)SessionData.SessionMode & (int)SessionCaps.ManageRepOp) != (int)SessionCaps.ManageRepOp || SessionData.Service == null || SessionData.Service.RemoteNUR<0)
                // Authentification nécessaire
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.UNAUTHORIZED);

            try
            {
                args = GetArgs(ReceivedPacket.Data);
            }
            catch
            {
                // Format de la commande incorrect
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.FORBIDDEN);
            }
            return null;
        }
    }
}
