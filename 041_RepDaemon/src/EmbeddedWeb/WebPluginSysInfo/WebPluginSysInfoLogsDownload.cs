/*
 * Serves the daemon's log files through the embedded web interface, and flushes the disk logs
 * before either path runs. With an "archive" request argument it streams that one file from the
 * directory of the daemon's log file as a download. Without it, it renders an HTML table of every
 * entry whose name starts with the log file's name, oldest creation time first. Each row links
 * back to this same page with "archive" set to that entry's name, so a click takes the download
 * path.
 */
#region Using Directives
using System;
using System.IO;

using System.Linq;

using LoadResources;
using TemplateObjet;
using NetworkLayer;
using NetworkLayer.Comm;
using logger;
#endregion

namespace RepDaemon.EmbeddedWeb.WebPluginSysInfo
{
	public class WebPluginSysInfoLogsDownload : WebPlugin
	{
		public override void ProcessEntry (ProgressTraitment ProcessTraitment, WebResponder Responder, VNWHTTPResponse Response)
		{
			// A missing argument yields "", which selects the listing path below.
			string		archive = Response.Request.RequestArgs.Get ("archive", "");
			RepDaemon	daemon = (RepDaemon) Response.Request.EndPoint.ParentDaemon;

			daemon.FlushDiskLogs ();

			if (archive != "")
			{
				try
				{
					// Path.GetFileName keeps only the last name component, so an argument such as
					// "sub/app.log.2.gz" opens "app.log.2.gz" next to the daemon's log file.
					// FileShare.ReadWrite lets the file open while another handle still has it
					// open for writing.
					Stream				strea = new FileStream (System.IO.Path.GetDirectoryName (daemon.LogFileName) + Path.DirectorySeparatorChar + Path.GetFileName (archive), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

					try
					{
						long			lfs;

						// The size is found by seeking to the end and reading the position, then
						// rewinding so that WriteFromStream starts at byte 0.
						strea.Seek (0, SeekOrigin.End);
						lfs = strea.Position;
						strea.Seek (0, SeekOrigin.Begin);

						// Only ".gz" names get the gzip type; every other name, ".bz2" included,
						// is sent as generic binary.
						if (archive.EndsWith (".gz"))
							Response.ContentType = "application/x-gzip";
						else
							Response.ContentType = "application/binary";
						// Control characters, double quotes and backslashes are dropped from the
						// name so that they cannot end the quoted filename value early; the byte
						// length measured above is appended as size.
						Response.ContentDisposition = "attachment; filename=\"" + new string (Path.GetFileName (archive).Where (c => !char.IsControl (c) && c != '"' && c != '\\').ToArray ()) + "\"; size=" + lfs.ToString ();
						Response.WriteFromStream (strea);
					}
					finally
					{
						strea.Close ();
					}
				}
				catch
				{
					// Any exception, from a missing file through to a failed write, is answered
					// with a 404.
					Responder.Do404 (Response);
				}
				// Returning here keeps the listing HTML out of a download response.
				return;
			}

			PushTitle (Response, LoadResources.LoadPack.StringLangFormat (Response.Request.EndPoint.SlotCulture, "Téléchargement des historiques de journaux"));
			PushSubTitle (Response, LoadResources.LoadPack.StringLangFormat (Response.Request.EndPoint.SlotCulture, "Vous trouverez dans cette section la liste des fichiers de journalisation archivés par le programme. Cliquez sur une archive pour la télécharger."));

			Response.WriteLine ("<div id='logsdownload'>");

			Response.Write ("<table class='border'><thead><tr>");

			Response.Write ("<th class='enteteTable'>");
			Response.Write (LoadResources.LoadPack.Translate (Response.Request.EndPoint.SlotCulture, "Archive"));
			Response.Write ("</th>");
			Response.Write ("<th class='enteteTable'>");
			Response.Write (LoadResources.LoadPack.Translate (Response.Request.EndPoint.SlotCulture, "Date d\'archivage"));
			Response.Write ("</th>");
			Response.Write ("<th class='enteteTable'>");
			Response.Write (LoadResources.LoadPack.Translate (Response.Request.EndPoint.SlotCulture, "Taille"));
			Response.Write ("</th>");
			Response.WriteLine ("</tr></thead>");
			string		filters = daemon.LogFileName;

			#region Get all arhives and logs created whatever file renaming pattern used and sort it by days
			DirectoryInfo								dirinfo = new DirectoryInfo (Path.GetDirectoryName (filters));
			// The trailing "*" matches the current log file as well as every name that extends it.
			System.IO.FileSystemInfo[]					lst = dirinfo.GetFileSystemInfos (Path.GetFileName (filters) + "*");

			lst = lst.OrderBy (f => f.CreationTime).ToArray ();
			#endregion

			// The flag flips before each row is written, so the first row is "normal", the second
			// "twiced", and so on.
			bool											twiced = true;
			foreach (FileSystemInfo fil in lst)
			{
				twiced = !twiced;

				Response.Write ("<tr class=\"");
				if (twiced)
					Response.Write ("twiced");
				else
					Response.Write ("normal");
				Response.WriteLine ("\">");

				Response.Write ("<td>");
				Response.Write ("<a href='./");
				// The current request arguments are copied and only "archive" is overwritten, so
				// the link keeps any other arguments.
				Response.Write (NetworkLayer.Comm.VNWHTTPArguments.CopyFrom (Response.Request.RequestArgs).Set ("archive", fil.Name).Encode ());
				Response.Write ("'>");
				Response.Write (fil.Name);
				Response.Write ("</a>");
				Response.Write ("</td>");

				// Only ".bz2" entries show their creation time; all other entries show "-".
				if (fil.Name.EndsWith (".bz2"))
				{
					Response.Write ("<td>");
					Response.Write (fil.CreationTime.ToString ("G", (System.IFormatProvider) Response.Request.EndPoint.SlotCulture));
					Response.Write ("</td>");
				}
				else
					Response.Write ("<td>-</td>");

				Response.Write ("<td class=\"size\">");
				// A FileInfo is built from the full path because the listed FileSystemInfo exposes
				// no Length.
				FileInfo									finfo = new FileInfo (fil.FullName);
				Response.Write (LoadResources.LoadPack.FormatSize (Response.Request.EndPoint.SlotCulture, false, Convert.ToDouble (finfo.Length)));
				Response.WriteLine ("</td>");

				Response.WriteLine ("</tr>");
			}

			Response.WriteLine ("</table>");
			Response.WriteLine ("</div>");
		}
	}
}
