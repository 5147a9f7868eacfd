/*
 * Scheduled task that broadcasts a configured text to the front ends through the daemon, splitting
 * it into pieces of at most 160 characters. SendLiveMsg is static and needs only a progress
 * context, a daemon and the text.
 */
using System;
using norroZo.Utilitaire;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionSQL;
using norroZo;
using TemplateObjet;
using Newtonsoft.Json;
using VReport.Constantes;
using Filters;
using RepClient.Constantes;
using RepGestionBase.Utilitaire.TacheCron;
using LoadResources;

namespace RepDaemon.TachesCron
{
	/// <summary>
	/// Tache envoyant un message aux sup
	/// </summary>
	public class LiveMessage : CronTacheWithArgs<CronArgsMessage>
	{
		const int _MsgSizeMax = 160;

		public override int RunLimit { get { return 4; } }

		public override string LogName => "livemsg";

		protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
		{
			OutArgs.IsError = false;

			// A blank or whitespace-only message sends nothing.
			if (_Configuration.Message.Trim() != "")
			{
				SendLiveMsg(ctx.ProgressTraitment, (RepDaemon)ctx.Daemon, _Configuration.SendToAllNetwork, _Configuration.Message);
			}

			OutArgs.Message = "";
		}

		public static void SendLiveMsg(ProgressTraitment SendMsgTraitment, RepDaemon RepParent, bool ReachOutside, string Message)
		{
			if (Message.Length > 5 * _MsgSizeMax)
			{
				throw new Exception(LoadPack.Translate("Live message trop volumineux pour être envoyé !"));
			}

			string rmsg = Message;

			while (rmsg != "")
			{
				string msg;
				if (rmsg.Length <= _MsgSizeMax)
				{
					msg = rmsg;
					rmsg = "";
				}
				else
				{
					// Example: 400 characters give 157 plus "..." first, then "..." plus the 243
					// left over, which splits again into 160 and then 92 characters, so three
					// alerts are sent.
					msg = rmsg.Substring(0, _MsgSizeMax - 3) + "...";
					rmsg = "..." + rmsg.Substring(_MsgSizeMax - 3);
				}

				RepParent.AlertFrontEnds(SendMsgTraitment, msg);
			}
		}
	}
}
