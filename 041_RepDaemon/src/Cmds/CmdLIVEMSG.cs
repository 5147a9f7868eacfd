/*
 * Handles the livemsg command, which starts or stops a live message. ValidateQuery requires login
 * and CONF_REPLICAT_LIVEMSG, then reads "yes <text>" or "no <text>" into a start flag and the
 * message. ExecuteQuery passes both to LiveMessage.SendLiveMsg for the owning daemon and answers
 * REPOK.
 */
using RepCommon;
using IOLicence;
using NetworkLayer.Comm;
using RepCommon.Utilitaires;
using TemplateObjet;
using RepClient.RepMessaging;

namespace RepDaemon.Cmds
{
	class CmdLIVEMSG : CmdGeneric
	{
		#region CmdGeneric Membres

		public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
		{
			bool bStart = (bool) args[0];
			string Msg = (string) args[1];

			TachesCron.LiveMessage.SendLiveMsg(OperationTraitment, (RepDaemon) slot.ParentDaemon, bStart, Msg);

			return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPOK);
		}
		public override string GetQueryCmd()
		{
			return "livemsg";
		}

		public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
		{
			args = null;

			if (!SessionData.bIsLoggued)
				return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPNOTLOGGED);

			// A logged-in user without the right gets REPNOTALLOWED, not REPNOTLOGGED.
			if (!SessionData.UserRights.ContainsAll(CSTRights.CONF_REPLICAT_LIVEMSG))
				return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPNOTALLOWED);

			try
			{
				// The split keeps at most two parts, so the message keeps its own separators. For
				// example, "yes hello world" gives true and "hello world".
				string[] tblCmdParams = ReceivedPacket.Data.Split(QueryStdSep, 2);

				if (tblCmdParams.Length > 1)
				{
					// The flag word is case-insensitive. Anything other than yes or no, or a flag
					// with no message, is a syntax error.
					if (tblCmdParams[0].ToLower() == "yes")
						args = new object[] {true, tblCmdParams[1]};
					else if (tblCmdParams[0].ToLower() == "no")
						args = new object[] {false, tblCmdParams[1]};
					else
						return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPSYNTAX);
				}
				else
					return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPSYNTAX);
			}
			catch
			{
				return GetResponsePacket(slot, ReceivedPacket, RepProtocol.REPSYNTAX);
			}

			return null;
		}

		#endregion CmdGeneric Membres
	}
}
