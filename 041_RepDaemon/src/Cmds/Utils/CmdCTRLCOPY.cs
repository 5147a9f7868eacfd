/*
 * Lets a logged-in client drive the daemon's AttachmentsGrabber through the CTRLCOPY command.
 * ValidateQuery rejects sessions without hello or login, and empty data. ExecuteQuery then splits
 * the data into a level word, a command word and space-separated arguments. Only the PJ level is
 * handled: COPY, PAUSE, RESUME and CANCEL build a WorkKey from two arguments, while STATUS and
 * CLEAR take one. Every malformed or unknown request gets WRONGARGS with an empty body, and the
 * command cannot be cancelled while running.
 */
using System;
using NetworkLayer;
using NetworkLayer.Comm;
using RepDaemon.Threads;
using TemplateObjet;
using System.ServiceProcess;
using RepClient.RepMessaging;
using IOLicence;

namespace RepDaemon.Cmds.Utils
{
    class CmdCTRLCOPY : CmdGeneric
    {
        public override bool Cancelable
        {
            get
            {
                return false;
            }
        }

        public override NetworkLayer.Comm.VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            RepDaemon daemon = (RepDaemon)slot.ParentDaemon;

            // syntax : LVL1 command . Command args
            string strRC = ReceivedPacket.Data;
            // IndexOf returns -1 when there is no space and 0 when the data starts with one. Both
            // fail the <= 0 test, so the level word is never empty.
            int iFirstSpace = strRC.IndexOf(' ', 0);
            if (iFirstSpace <= 0) return VNWPacket.BuildResponse(ReceivedPacket, RepProtocol.WRONGARGS, "");
            string strLVL1 = strRC.Substring(0, iFirstSpace);
            string strRC1 = strRC.Substring(iFirstSpace + 1);
            // The command word also needs a following space, so one-argument forms must carry
            // their argument. "PJ STATUS" alone is rejected here, while "PJ STATUS x" leaves
            // strRC1 as "x".
            iFirstSpace = strRC1.IndexOf(' ', 0);
            if (iFirstSpace <= 0) return VNWPacket.BuildResponse(ReceivedPacket, RepProtocol.WRONGARGS, "");
            string strCommand = strRC1.Substring(0, iFirstSpace);
            strRC1 = strRC1.Substring(iFirstSpace + 1);

            if (strLVL1 == "PJ")
            {
                // Example: "PJ COPY a b" yields strLVL1 "PJ", strCommand "COPY" and the split
                // ["a", "b"]. Split keeps empty entries, so a doubled space changes the count and
                // fails the length check.
                string[] aSplittedRC = strRC1.Split(' ');
                switch (strCommand)
                {
                    case "COPY":
                        if (aSplittedRC.Length != 2) return VNWPacket.BuildResponse(ReceivedPacket, RepProtocol.WRONGARGS, "");
                        daemon.AttachmentsGrabber.WorkOn(new RepAttachmentsGrabber.WorkKey(aSplittedRC[0], aSplittedRC[1]));
                        return VNWPacket.BuildResponse(ReceivedPacket, RepProtocol.OK, "");
                    case "PAUSE":
                        if (aSplittedRC.Length != 2) return VNWPacket.BuildResponse(ReceivedPacket, RepProtocol.WRONGARGS, "");
                        daemon.AttachmentsGrabber.PauseJob(new RepAttachmentsGrabber.WorkKey(aSplittedRC[0], aSplittedRC[1]));
                        return VNWPacket.BuildResponse(ReceivedPacket, RepProtocol.OK, "");
                    case "RESUME":
                        if (aSplittedRC.Length != 2) return VNWPacket.BuildResponse(ReceivedPacket, RepProtocol.WRONGARGS, "");
                        // RESUME calls WorkOn with the same key shape as COPY, so starting and
                        // resuming a job share one entry point.
                        daemon.AttachmentsGrabber.WorkOn(new RepAttachmentsGrabber.WorkKey(aSplittedRC[0], aSplittedRC[1]));
                        return VNWPacket.BuildResponse(ReceivedPacket, RepProtocol.OK, "");
                    case "CANCEL":
                        if (aSplittedRC.Length != 2) return VNWPacket.BuildResponse(ReceivedPacket, RepProtocol.WRONGARGS, "");
                        daemon.AttachmentsGrabber.DropWork(new RepAttachmentsGrabber.WorkKey(aSplittedRC[0], aSplittedRC[1]));
                        return VNWPacket.BuildResponse(ReceivedPacket, RepProtocol.OK, "");
                    case "STATUS":
                        if (aSplittedRC.Length != 1) return VNWPacket.BuildResponse(ReceivedPacket, RepProtocol.WRONGARGS, "");
                        // Only STATUS returns data: the grabber's status text for the single
                        // argument becomes the OK body, while the other commands reply with an
                        // empty body.
                        string strStatus = daemon.AttachmentsGrabber.GetStatus(aSplittedRC[0]);
                        return VNWPacket.BuildResponse(ReceivedPacket, RepProtocol.OK, strStatus);
                    case "CLEAR":
                        if (aSplittedRC.Length != 1) return VNWPacket.BuildResponse(ReceivedPacket, RepProtocol.WRONGARGS, "");
                        daemon.AttachmentsGrabber.ClearStatus(aSplittedRC[0]);
                        return VNWPacket.BuildResponse(ReceivedPacket, RepProtocol.OK, "");
                    default:
                        return VNWPacket.BuildResponse(ReceivedPacket, RepProtocol.WRONGARGS, "");
                }
            }
            // Any level other than PJ, compared case-sensitively, falls through to WRONGARGS.
            return VNWPacket.BuildResponse(ReceivedPacket, RepProtocol.WRONGARGS, "");
 
        }

        public override string GetQueryCmd()
        {
            return "CTRLCOPY";
        }

        public override NetworkLayer.Comm.VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;
            if (!SessionData.bHaveHellowed)
                return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.NOTHELLOWED);
            if (!SessionData.bIsLoggued)
                return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.NOTLOGGEDIN);
            if (ReceivedPacket.Data == "")
                return GetResponsePacket(slot, ReceivedPacket, RepClient.RepMessaging.RepProtocol.SYNTAXERR);
            return null;
        }
    }
}
