/*
 * Handles the help command. It sends one line listing the daemon's accepted queries, built from
 * ParentDaemon.Queries.ToString() through a translated format string, followed by the
 * ready-for-commands status.
 */
using System;

using NetworkLayer.Comm;

using TemplateObjet;
using LoadResources;

namespace RepDaemon.Cmds
{
    class CmdHELP : CmdGeneric
    {
        public override bool Cancelable { get { return false; } }

        public override VNWPacket ExecuteQuery(VNWSlot slot,
            ProgressTraitment OperationTraitment,
            RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket,
                    (int)RepClient.RepMessaging.RepProtocol.OkCompleted,
                    LoadPack.StringLangFormat(slot.SlotCulture, "Accepted queries : {0}", slot.ParentDaemon.Queries.ToString())));

            return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.OkReadyForCmds);
        }

        public override String GetQueryCmd()
        {
            return "help";
        }

        /// <summary>
        /// No preconditions apply. Help is accepted even before hello, takes no arguments and
        /// always validates.
        /// </summary>
        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;

            return null;
        }
    }
}
