using LoadResources;
using NetworkLayer.Comm;
using RepClient.RepMessaging;
using TemplateObjet;

namespace RepDaemon.Cmds.Utils
{
    /// <summary>
    /// Cancels a running command: Data is the ID the command sent in its ACK_DESC line. The
    /// client's VNWClient sends it when the traitment waiting for the answer is cancelled; the
    /// cancelled command then answers ERR_INTERRUPTED.
    /// </summary>
    class CmdABORT : CmdGeneric
    {
        /// <summary>
        /// ABORT itself is never given a cancel ID.
        /// </summary>
        public override bool Cancelable => false;

        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            CancelableTraitment toCancel;
            lock (CancelableTraitments)
            {
                if (!CancelableTraitments.TryGetValue((string)args[0], out toCancel))
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.RESOURCENOTREACHABLE);
            }

            try
            {
                toCancel.Traitment.UserCancel();
            }
            catch (LException e)
            {
                // The command has been made not cancelable by the user.
                return VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.CmdRefused, e.Message);
            }
            OperationTraitment.Logs.Info("Annulation demandée de la commande {0}", toCancel.Traitment);
            return GetResponsePacket(slot, ReceivedPacket, RepProtocol.OK);
        }

        public override string GetQueryCmd()
        {
            return "abort";
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;
            if (ReceivedPacket.Data.Trim() == "")
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.CmdParamSyntaxError);
            args = new object[] { ReceivedPacket.Data.Trim() };
            return null;
        }
    }
}
