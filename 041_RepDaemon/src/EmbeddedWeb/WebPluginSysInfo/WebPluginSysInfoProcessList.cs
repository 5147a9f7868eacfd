/*
 * Renders the process page: a memory graph, then one table row for each active information root
 * held by the daemon's ALogs. A row shows the root thread's name, its chain of operation logs, the
 * time since the root log's date, and the thread's priority and state. The "selected" argument is
 * matched as a substring of thread names, and matching rows carry the "selected" class.
 * ProcessEntry rebuilds _linkProcess before it calls _PrintLine, which uses it to make each name
 * link back to this page with that thread selected.
 */
#region Using Directives
using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;

using LoadResources;
using TemplateObjet;
using NetworkLayer.Comm;
using logger;
using System.Diagnostics;
#endregion

namespace RepDaemon.EmbeddedWeb.WebPluginSysInfo
{
	public class WebPluginSysInfoProcessList : WebPlugin
	{
		/// <summary>
		/// Link prefix that ProcessEntry writes and _PrintLine reads; _PrintLine appends a thread
		/// name and the closing quote.
		/// </summary>
		string								_linkProcess = "";

		public override void ProcessEntry (ProgressTraitment ProcessTraitment, WebResponder Responder, VNWHTTPResponse Response)
		{
			RepDaemon						refdmn = (RepDaemon) Response.Request.EndPoint.ParentDaemon;

			StringBuilder					sb = new StringBuilder ();
			// The result has the form "<a href='/" + translated section + "|" + translated page +
			// "/?selected=".
			sb.Append ("<a href='/");
			sb.Append (LoadResources.LoadPack.Translate (Response.Request.EndPoint.SlotCulture, "Informations Système"));
			sb.Append ("|");
			sb.Append (LoadResources.LoadPack.Translate (Response.Request.EndPoint.SlotCulture, "Processus"));
			sb.Append ("/?selected=");
			_linkProcess = sb.ToString ();

			PushTitle (Response, LoadResources.LoadPack.StringLangFormat (Response.Request.EndPoint.SlotCulture, "Liste des processus"));
			PushSubTitle (Response, LoadResources.LoadPack.StringLangFormat (Response.Request.EndPoint.SlotCulture, "Sont recencés dans cette liste tous les processus en cours d'éxécution sur ce service de réplication."));

			string							selected = Response.Request.RequestArgs.Get ("selected", "");

			PushGraph (Response, "memory", LoadResources.LoadPack.Translate ("Historique de la charge mémoire"));

			Response.WriteLine ("<div id='slotslist'>");

			Response.Write ("<table class='border'><thead><tr>");

			Response.Write ("<th class='enteteTable'>");
			Response.Write (LoadResources.LoadPack.Translate (Response.Request.EndPoint.SlotCulture, "Identifiant"));
			Response.Write ("</th>");
			Response.Write ("<th class='enteteTable'>");
			Response.Write (LoadResources.LoadPack.Translate (Response.Request.EndPoint.SlotCulture, "Opération"));
			Response.Write ("</th>");
			Response.Write ("<th class='enteteTable'>");
			Response.Write (LoadResources.LoadPack.Translate (Response.Request.EndPoint.SlotCulture, "Durée"));
			Response.Write ("</th>");
			Response.Write ("<th class='enteteTable'>");
			Response.Write (LoadResources.LoadPack.Translate (Response.Request.EndPoint.SlotCulture, "Priorité"));
			Response.Write ("</th>");
			Response.Write ("<th class='enteteTable'>");
			Response.Write (LoadResources.LoadPack.Translate (Response.Request.EndPoint.SlotCulture, "Etat"));
			Response.Write ("</th>");

			Response.WriteLine ("</tr></thead><tbody>");

			List<ActiveInformationLogger.ActiveInformationRoot>		lstRoots;

			// Copying into a new list lets the Remove call below change this list without changing
			// the collection returned by GetLogs.
			lstRoots = new List<ActiveInformationLogger.ActiveInformationRoot> (refdmn.ALogs.GetLogs ());

			if (selected != "")
			{
				ActiveInformationLogger.ActiveInformationRoot		foundRoot = null;

				foreach (ActiveInformationLogger.ActiveInformationRoot root in lstRoots)
				{
					// Every root that matches is printed here, but foundRoot keeps only the last
					// one. Only that root is removed, so any earlier matches are printed again in
					// the loop below, where they again get the "selected" class.
					if (selected != "" && root.RootThread.Name != null && root.RootThread.Name.Contains (selected))
					{
						_PrintLine (Response, "selected", root);
						foundRoot = root;
					}
				}
				if (foundRoot != null)
				{
					lstRoots.Remove (foundRoot);
					foundRoot = null;
				}
			}
			// The flag flips for every root in the list, including roots that are skipped or
			// selected, so the striping follows list position.
			bool							twice = true;
			foreach (ActiveInformationLogger.ActiveInformationRoot root in lstRoots)
			{
				twice = !twice;

				string						szName = "?";
				// If reading the thread or its name throws, szName stays "?" and the row is still
				// printed.
				try
				{
					Thread					curThread = root.RootThread;

					szName = curThread.Name;
				}
				catch
				{
				}

				// Roots whose thread name is "" are skipped. A null name still passes this test
				// and is printed.
				if (szName != "")
				{
					if (selected != "" && szName != null && szName.Contains (selected))
					{
						_PrintLine (Response, "selected", root);
					}
					else if (twice)
					{
						_PrintLine (Response, "twiced", root);
					}
					else
					{
						_PrintLine (Response, "normal", root);
					}
				}
			}
			Response.WriteLine ("</tbody></table>");

			Response.WriteLine ("</div>");
		}

		/// <summary>
		/// Writes one table row. Name, priority and state stay "?" when reading the thread throws,
		/// and the row is still written.
		/// </summary>
		private void _PrintLine (VNWHTTPResponse Response, string classe, ActiveInformationLogger.ActiveInformationRoot root)
		{
			string				name = "?";
			string				priority = "?";
			string				state = "?";
			Thread				thr;

			try
			{
				thr = root.RootThread;
				name = thr.Name;
				state = thr.ThreadState.ToString ();
				priority = thr.Priority.ToString ();
			}
			catch
			{
			}

			Response.Write ("<tr class='" + classe + "'>");
			Response.Write ("<td class='slotid'>");
			Response.Write (_linkProcess);
			// The same thread name ends the href started by _linkProcess and is then used as the
			// link text.
			Response.Write (name);
			Response.Write ("'>");
			Response.Write (name);
			Response.WriteLine ("</a></td>");
			Response.Write ("<td>");

			ActiveInformationLogger.ActiveInformationLog		inf = root.RootLog;

			Response.Write (inf.Translate (Response.Request.EndPoint.SlotCulture));
			// Each parent log is opened in a new nested div prefixed " @ ", and nlevel counts the
			// divs opened. For example, a root log with two parents opens two nested divs, and the
			// loop below closes exactly two.
			inf = inf.InformationParente;

			int				nlevel = 0;

			while (inf != null)
			{
				Response.Write ("<div class=\"decay\"> @ ");
				Response.Write (inf.Translate (Response.Request.EndPoint.SlotCulture));

				inf = inf.InformationParente;
				nlevel ++;
			}
			for (int i = 0; i < nlevel; i ++)
			{
				Response.Write ("</div>");
			}
			Response.WriteLine ("</td>");
			Response.Write ("<td>");
			// Elapsed time is measured from the root log's Date to the local current time.
			Response.Write (LoadPack.FormatDuration (DateTime.Now - root.RootLog.Date));
			Response.WriteLine ("</td>");
			Response.Write ("<td>");
			Response.Write (priority);
			Response.WriteLine ("</td>");
			Response.Write ("<td>");
			Response.Write (state);
			Response.WriteLine ("</td>");

			Response.WriteLine ("</tr>");
		}
	}
}
