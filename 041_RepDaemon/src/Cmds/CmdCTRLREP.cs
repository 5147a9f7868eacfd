/*
 * Parses and executes the ctrlrep command, which switches debug logging, reposts operations and
 * relays replication status requests between daemons. ValidateQuery turns the packet's first word
 * into a RepControlType and passes any remaining text as a second argument. ExecuteQuery then acts
 * on that argument list. For the status verbs, a non-master daemon forwards the command through
 * its Synchronoton, while the master answers it. Answers go through HandleRepsStatusResponse,
 * which delivers the status either to monitor sessions or to the replication slot whose NUR leads
 * the message. When the daemon has no Synchronoton, every verb is skipped and REPOK is returned.
 */
using LoadResources;
using NetworkLayer.Comm;
using RepClient.Constantes;
using RepClient.RepMessaging;
using RepCommon;
using RepGestionBase;
using System;
using System.Data.Common;
using System.IO;
using System.Text;
using RepCommon.Utilitaires;

namespace RepDaemon.Cmds
{
	class CmdCTRLREP : CmdGeneric
	{
        /// <summary>
        /// The values travel only as boxed enum members in args[0], from ValidateQuery to
        /// ExecuteQuery.
        /// </summary>
        private enum RepControlType
        {
            GetRepsStatus=0,
            PutRepsStatus=1,
            Debug=2,
            StopDebug=3,
            Repost=4
        }


		#region CmdGeneric Membres

		public override VNWPacket ExecuteQuery(VNWSlot slot, TemplateObjet.ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
		{
			RepDaemon Parent = (RepDaemon) slot.ParentDaemon;
            RepControlType Ord = (RepControlType) args[0];

            // This early return also covers Debug, StopDebug and Repost, so none of them act on a
            // daemon without a synchronizer.
            if (Parent.Synchronoton == null)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPOK);

			switch (Ord)
			{
				case RepControlType.Repost:
					StringBuilder ErrBuf = new StringBuilder();
					// Failures are collected in ErrBuf and sent back as the response text, while
					// the code stays REPOK.
					global::RepDaemon.TachesCron.RepostOperations.RepostAllOperations(OperationTraitment, Parent.CreateEnvironment(), null, ErrBuf);
					return VNWPacket.BuildResponse(ReceivedPacket, (int) RepProtocol.REPOK, ErrBuf.ToString());
                case RepControlType.Debug:
					// The "debug" name is appended straight to ZonePath, so ZonePath is expected
					// to end with a separator. Close releases the handle so that StopDebug can
					// later delete the empty marker file.
					File.Create(Parent.Config.ZonePath + "debug").Close();
					Parent.SetLogLevel();
					break;
				case RepControlType.StopDebug:
					// File.Delete does not throw when the marker is already absent, so calling
					// StopDebug twice is harmless.
					File.Delete(Parent.Config.ZonePath + "debug");
					Parent.SetLogLevel();
					break;
				case RepControlType.GetRepsStatus:
                    // RecordID keeps a leading space so it can be appended to the query. "-" marks
                    // a request with no origin. For example, a child with NUR 5 receiving no
                    // argument sends "CTRLREP GETREPSSTATUS 5 -".
                    string RecordID;
                    if (args.Length > 1)
                        RecordID = " " + Convert.ToString(args[1]);
                    else
                        RecordID = " -";

					if (!Parent.Config.IsMasterRep)
					{
						RepSynchro Syncho = Parent.Synchronoton;

                        // Send failures are swallowed and the caller still gets REPOK.
                        try
                        {
                            if (Syncho != null)
                                Syncho.Send(OperationTraitment, VNWPacket.BuildQuery("CTRLREP GETREPSSTATUS " + Parent.Environment.NUR.ToString() + RecordID));
                        }
                        catch { }
                    }
					else
					{
						// Asks the Daemon sessions for their status and answers with this daemon's
						// own RepStatus. For example, RecordID " 5 -" becomes "5 - <status>",
						// which is routed to the slot whose NUR is 5. A bare " -" becomes "-
						// <status>", which goes to the monitors.
						Parent.Notify(OperationTraitment, "WANTREPSSTATUS", RecordID, SessionType.Daemon);
						HandleRepsStatusResponse(OperationTraitment, Parent, RecordID + " " + Parent.RepStatus);
					}

					return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPOK);
				case RepControlType.PutRepsStatus:
					string Status = "";

					if (args.Length > 1)
						Status = Convert.ToString(args[1]);

					// A non-master relays the status text upward unchanged, so it reaches the
					// master, which routes it by its leading id.
					if (!Parent.Config.IsMasterRep)
					{
						RepSynchro Syncho = Parent.Synchronoton;

                        try
                        {
                            if (Syncho != null)
                                Syncho.Send(OperationTraitment, VNWPacket.BuildQuery("CTRLREP PUTREPSSTATUS " + Status));
                        }
                        catch { }
                    }
					else
						HandleRepsStatusResponse(OperationTraitment, Parent, Status);

					return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPOK);
				default:
					return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERROR);
			}

			return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPOK);
		}

		/// <summary>
		/// ResponseMsg must be "&lt;id&gt; &lt;text&gt;" or "- &lt;text&gt;". A "-" sends the text
		/// to Monitor sessions. Otherwise the integer id selects the replication slot that gets a
		/// GRREPSTAT notice, and the message is dropped when no slot matches.
		/// </summary>
		public static void HandleRepsStatusResponse(TemplateObjet.ProgressTraitment OperationTraitment, RepDaemon ParentDaemon, string ResponseMsg)
		{
			string[] tblStatus = ResponseMsg.Trim().Split(new char[] {' '}, 2);

			if (tblStatus[0] == "-")
			{
				ParentDaemon.Notify(OperationTraitment, "GREPSTAT", tblStatus[1], SessionType.Monitor);
				return;
			}

			int RepID = Convert.ToInt32(tblStatus[0]);
			VNWSlot Dest = ParentDaemon.FindReplicationSlotByNUR(RepID);

			if (Dest != null)
				Dest.PlanPacket(OperationTraitment, VNWPacket.BuildNotice("GRREPSTAT", tblStatus[1]));
		}

		public override string GetQueryCmd()
		{
			return "ctrlrep";
		}

		public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
		{
			args = null;

			// Every verb requires a logged-in session.
			if (!SessionData.bIsLoggued)
				return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPNOTLOGGED);

			try
			{
				//Cmd Param
				string[] tblCmd = ReceivedPacket.Data.Split(new char[] {' '}, 2);
				tblCmd[0] = tblCmd[0].ToLower();

                switch (tblCmd[0].ToLower())
                {
                    case "debug":
                        // Debug switching needs maintenance level 2 or more. A lower level gets
                        // the same REPNOTLOGGED answer as a session that is not logged in.
                        if (SessionData.MaintenanceLevelAccess < 2)
                            return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPNOTLOGGED);

                        args = new object[] { RepControlType.Debug };
                        return null;

                    case "debug-stop":
                        if (SessionData.MaintenanceLevelAccess < 2)
                            return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPNOTLOGGED);

                        args = new object[] { RepControlType.StopDebug };
                        return null;

                    case "repost":
                        args = new object[] { RepControlType.Repost };
                        return null;


                    case "getrepsstatus":
                        RepControlType Type = RepControlType.GetRepsStatus;

                        // The split keeps at most two parts, so the whole remainder, for example
                        // "5 -", becomes the single second argument.
                        if (tblCmd.Length > 1)
                            args = new object[] { Type, tblCmd[1] };
                        else
                            args = new object[] { Type };

                        return null;

                    case "putrepsstatus":
                        Type = RepControlType.PutRepsStatus;

                        if (tblCmd.Length > 1)
                            args = new object[] { Type, tblCmd[1] };
                        else
                            args = new object[] { Type };

                        return null;
                }
            }
			catch
			{
				return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPSYNTAX);
			}

			// An unknown verb falls out of the switch and is answered as a syntax error.
			return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPSYNTAX);
		}

		#endregion CmdGeneric Membres
	}
}
