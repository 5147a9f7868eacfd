/*
 * Renders the list of file transfers in progress from the daemon's FileLockUps as an HTML table,
 * with row classes alternating "normal" and "twiced". For each transfer it shows the slot id and
 * name, a culture-aware description of the mode, and the file path with the configured temporary
 * and zone paths removed. It also shows the speed in kB/s, the progress as a percentage of the
 * total size, and the time elapsed since the transfer was created.
 */
#region Using Directives
using System;
using System.Security;

using LoadResources;
using TemplateObjet;
using NetworkLayer.Comm;

using RepDaemon.Utilitaires.RepFileLockups;

#endregion

namespace RepDaemon.EmbeddedWeb.WebPluginSysInfo
{
	public class WebPluginSysInfoTransfert : WebPlugin
	{
		public override void ProcessEntry (ProgressTraitment ProcessTraitment, WebResponder Responder, VNWHTTPResponse Response)
		{
			RepDaemon			refdmn = (RepDaemon) Response.Request.EndPoint.ParentDaemon;

			PushTitle (Response, LoadPack.StringLangFormat (Response.Request.EndPoint.SlotCulture, "Liste des transferts en cours"));
			PushSubTitle (Response, LoadResources.LoadPack.StringLangFormat (Response.Request.EndPoint.SlotCulture, "La liste suivante contient tous les transferts de fichier en cours de ce service de réplication vers les services et terminaux qui y sont connectés."));

			Response.WriteLine ("<div id='slotslist'>");
			Response.Write ("<table class='border'><thead><tr>");
			Response.Write ("<th class='enteteTable'>");
			Response.Write (LoadPack.Translate (Response.Request.EndPoint.SlotCulture, "Slot ID."));
			Response.Write ("</th>");
			Response.Write ("<th class='enteteTable'>");
			Response.Write (LoadPack.Translate (Response.Request.EndPoint.SlotCulture, "Nom"));
			Response.Write ("</th>");
			Response.Write ("<th class='enteteTable'>");
			Response.Write (LoadPack.Translate (Response.Request.EndPoint.SlotCulture, "Mode"));
			Response.Write ("</th>");
			Response.Write ("<th class='enteteTable'>");
			Response.Write (LoadPack.Translate (Response.Request.EndPoint.SlotCulture, "Fichier"));
			Response.Write ("</th>");
			Response.Write ("<th class='enteteTable'>");
			Response.Write (LoadPack.Translate (Response.Request.EndPoint.SlotCulture, "Vitesse"));
			Response.Write ("</th>");
			Response.Write ("<th class='enteteTable'>");
			Response.Write (LoadPack.Translate (Response.Request.EndPoint.SlotCulture, "Progression"));
			Response.Write ("</th>");
			Response.Write ("<th class='enteteTable'>");
			Response.Write (LoadPack.Translate (Response.Request.EndPoint.SlotCulture, "Durée"));
			Response.Write ("</th>");

			Response.WriteLine ("</tr></thead><tbody>");

			// Flipped before each row, so the first row is "normal".
			bool							twice = true;
			RepFileLock[]					tfrs = refdmn.FileLockUps.GetTransferts ();
			foreach (RepFileLock lock0 in tfrs)
			{
				twice = !twice;

				Response.Write ("<tr class=\"");

				if (twice)
					Response.Write ("twiced");
				else
					Response.Write ("normal");

				Response.Write ("\">");
				Response.Write ("<td class='slotid'>");
				Response.Write (lock0.Slot.Id.ToString ());
				Response.WriteLine ("</td>");
				Response.Write ("<td>");
				Response.Write (lock0.Slot.ToString ());
				Response.WriteLine ("</td>");
				Response.Write ("<td>");
				// The mode enum is turned into text through its description for the request's
				// culture.
				Response.Write (EnumDescription.ReturnDescription (Response.Request.EndPoint.SlotCulture, lock0.Mode));
				Response.WriteLine ("</td>");
				Response.Write ("<td>");
				// Replace removes every occurrence of each configured path, not only a leading
				// one. The remainder is then escaped with SecurityElement.Escape before it is
				// placed in the HTML.
				Response.Write (SecurityElement.Escape (lock0.Filename.Replace (refdmn.Config.TmpPath, "").Replace (refdmn.Config.ZonePath, "")));
				Response.WriteLine ("</td>");
				Response.Write ("<td>");
				// Speed is divided by 1024 and shown with two decimals, so 51200 is shown as
				// "50.00 kB/s". The decimal separator follows the current thread's culture.
				Response.Write (String.Format ("{0:F2} kB/s", lock0.Speed / (1024)));
				Response.WriteLine ("</td>");
				Response.Write ("<td>");

				// A zero total size is shown as "n/a" instead of being used as a divisor.
				if (lock0.TotalSize == 0)
					Response.Write (LoadPack.Translate (Response.Request.EndPoint.SlotCulture, "n/a"));
				else
					Response.Write (String.Format ("{0:P2}", ((double) lock0.Position) / ((double) lock0.TotalSize)));
				Response.WriteLine ("</td>");
				Response.Write ("<td>");
				// Elapsed time runs from the lock's creation date to the local current time.
				Response.Write (LoadPack.FormatDuration ((DateTime.Now - lock0.DateCreate)));
				Response.WriteLine ("</td>");
				Response.WriteLine ("</tr>");
			}

			Response.WriteLine ("</tbody></table>");

			Response.WriteLine ("</div>");
		}
	}
}
