/*
 * Renders a paged, filterable view of the daemon's log file. Each line is split on '|' into date,
 * category tag, severity type and message, then parsed into an EntryLog and counted per category
 * and per type. Lines are then filtered by the cfta, cfty[] and search query arguments. Selected
 * lines are numbered into pages of 500 and only the requested page is queued, before the filter
 * forms, two pagers and the entry table are written. The inverted variant differs only in Sens
 * returning false, which reverses the reader.
 */
using System;
using NetworkLayer.Comm;
using LoadResources;
using TemplateObjet;
using RepGestionBase;
using System.IO;
using NetworkLayer.Utilitaires;
using System.Collections.Generic;

namespace RepDaemon.EmbeddedWeb.WebPluginSysInfo
{
	public class WebPluginSysInfoLogs : WebPlugin
	{
		/// <summary>
		/// True reads the file from start to end. The override in WebPluginSysInfoInvertLogs
		/// returns false, which reverses the reader and switches the title.
		/// </summary>
		protected virtual bool Sens()
		{ return true; }

		/// <summary>
		/// Each link copies the current query arguments and changes only VarName, so active filters
		/// survive paging. Example: page 3 of 5 links to 1, 2, 4 and 5. With no selected entries
		/// NbPages is 0, so the pager shows "1 / 0" and no forward links.
		/// </summary>
		void PushPager(VNWHTTPResponse Response, string VarName, int NoPage, int NbPages)
		{
			Response.WriteLine("<div class='pager'>");
			if (NoPage > 1)
			{
				Response.Write("<a href='./"); 
				Response.Write(VNWHTTPArguments.CopyFrom(Response.Request.RequestArgs)
									.Set(VarName, "1")
									.Encode());
				Response.Write("'>|<<</a> ");

				Response.Write("<a href='./");
				Response.Write(VNWHTTPArguments.CopyFrom(Response.Request.RequestArgs)
									.Set(VarName, (NoPage - 1).ToString())
									.Encode());
				Response.Write("'>-</a> ");
			}

			Response.Write("<span class='nopage'>"); Response.Write(NoPage.ToString()); Response.Write("</span>&nbsp;/&nbsp;<span class='nbpages'>"); Response.Write(NbPages.ToString()); Response.Write("</span>");

			if (NoPage < NbPages)
			{
				Response.Write(" <a href='./");
				Response.Write(VNWHTTPArguments.CopyFrom(Response.Request.RequestArgs)
									.Set(VarName, (NoPage + 1).ToString())
									.Encode());
				Response.Write("'>+</a>");

				Response.Write(" <a href='./");
				Response.Write(VNWHTTPArguments.CopyFrom(Response.Request.RequestArgs)
									.Set(VarName, NbPages.ToString())
									.Encode());
				Response.Write("'>>>|</a>");
			}
			Response.WriteLine("</div>");
		}

		public override void ProcessEntry(ProgressTraitment ProcessTraitment, WebResponder Responder, VNWHTTPResponse Response)
		{
			bool sens = Sens();
			if (sens)
			{ PushTitle(Response, LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture, "Journaux de fonctionnement du système")); }
			else
			{ PushTitle(Response, LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture, "Journaux inversés de fonctionnement du système")); }

			PushSubTitle(Response, LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture,
								"Ce module vous permet d'accéder aux journaux d'application du système de réplication. " +
								"Tous les évènements notables y sont répertoriés."
			));
			Response.WriteLine("<div id='logs'>");
			try
			{				
				RepDaemon rep_daemon = (RepDaemon)Response.Request.EndPoint.ParentDaemon;
				// FlushDiskLogs is called before the file is opened. FileShare.ReadWrite allows
				// reading while the file is still open for writing elsewhere.
				rep_daemon.FlushDiskLogs();
				string LogFile = rep_daemon.LogFileName;
				
				if (LogFile == "")
					throw new Exception(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Aucun fichier journal trouvé"));

				int MAX_ENTRY_BY_PAGE = 500;
				// A missing, non-numeric or below-1 page becomes 1. There is no upper bound, so a
				// page past the end shows an empty table.
				int NoPage;
				try
				{
					NoPage = Convert.ToInt32(Response.Request.RequestArgs.Get("page", "1"));
				}
				catch
				{
					NoPage = 1;
				}
				if (NoPage < 1)
					NoPage = 1;
				
				bool AddAllCateg = false; 
				
				string FilterCategs = Response.Request.RequestArgs.Get("cfta", "");
				List<string> FilterTypes = Response.Request.RequestArgs.GetArray("cfty[]");
				string FilterSearch = Response.Request.RequestArgs.Get("search", "");
				
				// With no cfty[] argument every type counts as selected: each new type met below
				// is appended to FilterTypes, so it passes the type filter and its checkbox
				// renders checked.
				if (FilterTypes.Count == 0) { AddAllCateg = true; }
				
				Dictionary<string, int> NbTotalCategs = new Dictionary<string,int>();
				Dictionary<string, int> NbTypesSensi = new Dictionary<string, int>();
				
				char[] messageSplitter = new char[1] { '|' };

				Queue<EntryLog> Entries = new Queue<EntryLog>();
				int Index = 0;
				int NbLogsOk = 0;
				int NbSelectedLogs = 0;
				int NoPageComp = 1;

				AStreamReader ar = new AStreamReader(new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
				if (!sens)
					ar.Revert();

				try
				{
					while (!ar.EndOfStream)
					{
						Index++;
						string s = ar.ReadLine();
						// Splitting into at most 4 parts keeps any '|' inside the message. Shorter
						// lines are skipped but still advance Index, so Index remains the line's
						// position in reading order.
						string[] strings = s.Split(messageSplitter, 4);
						
						// Checked once per line so a long scan can be cancelled.
						ProcessTraitment.CancelCheck();
						
						if (strings.Length > 3)
						{
							EntryLog el = new EntryLog(Index, strings);
							
							// The tallies are taken before filtering, so the filter menus offer
							// every category and type met, not only the selected ones.
							if (!NbTotalCategs.ContainsKey(el.MainTag))
								NbTotalCategs.Add(el.MainTag, 0);
							NbTotalCategs[el.MainTag]++;
							
							if (!NbTypesSensi.ContainsKey(el.Type))
							{
								NbTypesSensi.Add(el.Type, 0);
								if (AddAllCateg)
									FilterTypes.Add(el.Type);
							}
							NbTypesSensi[el.Type]++;
							
							if ((FilterCategs != el.MainTag) && (FilterCategs != ""))
								continue;
							
							// Filtrage par type:
							if (!FilterTypes.Contains(el.Type))
								continue;

							// The search matches anywhere in the raw line, tags and date included,
							// ignoring case.
							if (FilterSearch != "")
								if (s.IndexOf(FilterSearch, StringComparison.CurrentCultureIgnoreCase) < 0)
									continue;


							 
							// After 500 selected entries NbLogsOk restarts at 1 and NoPageComp
							// moves on, so the 501st selected line opens page 2. Only entries
							// whose computed page equals NoPage are queued.
							NbSelectedLogs++;
							NbLogsOk++;
							if (NbLogsOk > MAX_ENTRY_BY_PAGE)
							{
								NoPageComp++;
								NbLogsOk = 1;
							}

							if (NoPageComp == NoPage)
							{
								Entries.Enqueue(el);
								if (Entries.Count > MAX_ENTRY_BY_PAGE)
									break;
							}
						}
					}
				}
				finally
				{
					ar.Close();
				}
				
				Response.WriteLine("<div id='logfilters'>");
				
				Response.Write("<h3>"); Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Filtres")); Response.WriteLine("</h3>");
				
				Response.WriteLine("<div class='logfilter-search'>");
				Response.Write("<h4>"); Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Par mot-clé")); Response.WriteLine("</h4>");
				Response.Write("<form action='./' ");
				Response.WriteLine("method='get' id='fcfts'><p>");
				
				// Carries over the other current arguments, minus page and search, so a new search
				// keeps the category and type filters and starts at page 1.
				Response.Write(VNWHTTPArguments.CopyFrom(Response.Request.RequestArgs)
									.Clear("page")
									.Clear("search")
									.EncodeToForm() );
							
				Response.Write("<input type='text' size='10' name='search' value='");
				// The ampersand is replaced first so the entities added next are not escaped
				// twice. The value sits in a single-quoted attribute, which is why apostrophes are
				// escaped.
				Response.Write(FilterSearch.Replace("&", "&amp;").Replace("'", "&#39;").Replace("<", "&lt;").Replace(">", "&gt;"));
				Response.Write("' /> ");
				Response.WriteLine("<input type='submit' value='Chercher'/>");
				Response.WriteLine("</p></form></div>");
				
				Response.WriteLine("<div class=\"logfilter-type\">");
				Response.Write("<h4>"); Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Par sévérité")); Response.WriteLine("</h4>");
				Response.Write("<form action=\"./");
				Response.WriteLine("\" method=\"get\" id=\"fcfty\"><p>");
				
				// All cfty[] arguments are cleared so the checked boxes alone define the new set.
				// Unchecking the last box sends none, which the next request treats as all types.
				Response.Write(VNWHTTPArguments.CopyFrom(Response.Request.RequestArgs)
									.Clear("page")
									.ClearArray("cfty[]")
									.EncodeToForm() );
				
				foreach (KeyValuePair<string, int> kvp in NbTypesSensi)
				{
					Response.Write("<label><input type=\"checkbox\" name=\"cfty[]\" value=\"");
					Response.Write(System.Net.WebUtility.HtmlEncode(kvp.Key));
					Response.Write("\" onclick='document.getElementById(\"fcfty\").submit()' ");
					if (FilterTypes.Contains(kvp.Key))
						Response.Write("checked='checked' ");
					Response.Write("/>");
					Response.Write(System.Net.WebUtility.HtmlEncode(kvp.Key));
					Response.WriteLine("</label><br/>");
				}
				
				Response.WriteLine("</p></form></div>");
				
				Response.WriteLine("<div class=\"logfilter-tag\">");
				Response.Write("<h4>"); Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Par classification")); Response.WriteLine("</h4>");
				
				// This form carries no other arguments, so choosing a category drops the type and
				// search filters and the page.
				Response.Write("<form action='./");
				Response.WriteLine("' method='get' id='fcfta'><p>");
				
				Response.Write("<select name=\"cfta\" onchange='document.getElementById(\"fcfta\").submit()'>");
				
				foreach (KeyValuePair<string, int> kVp in NbTotalCategs)
				{
					Response.Write("<option value=\"" + System.Net.WebUtility.HtmlEncode(kVp.Key) + "\"");
					if (FilterCategs == kVp.Key)
						Response.Write(" selected=\"selected\" ");
					Response.Write(">" + System.Net.WebUtility.HtmlEncode(kVp.Key) + "</option>");
				}				
				
				Response.Write("</select>");
				Response.WriteLine("</p></form></div></div>");

				Response.Write("<div id=\"logscontent\"><h3>");
				Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Contenu des journaux"));
				Response.WriteLine("</h3>");


				// The page count is the ceiling of selected entries over 500; for example, 1201
				// entries give 3 pages.
				PushPager(Response, "page", NoPage, (int)Math.Ceiling((double)NbSelectedLogs / (double)MAX_ENTRY_BY_PAGE));

				Response.Write("<table class='border'><thead><tr>");
				Response.Write("<th class='enteteTable'>"); Response.Write("#"); Response.Write("</th>");
				Response.Write("<th class='enteteTable'>"); Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Type")); Response.Write("</th>");
				Response.Write("<th class='enteteTable'>"); Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Date")); Response.Write("</th>");
				Response.Write("<th class='enteteTable'>"); Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Module")); Response.Write("</th>");
				Response.Write("<th class='enteteTable'>"); Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "IP/Classe")); Response.Write("</th>");
				Response.Write("<th class='enteteTable'>"); Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Message")); Response.Write("</th>");
				Response.Write("</tr></thead><tbody>");

				{
					// twiced is flipped before each row, so the first row is "normal" and the
					// classes then alternate.
					bool twiced = true;
					while (Entries.Count > 0)
					{
						twiced = !twiced;
						EntryLog el = Entries.Dequeue();
						Response.Write("<tr class='"); if (twiced) { Response.Write("twiced"); } else { Response.Write("normal"); } Response.Write("'>");
						Response.Write("<td class='l-nl'>#"); Response.Write(el.Index.ToString()); Response.Write("</td>");
						Response.Write("<td class='l-it'>"); Response.Write(System.Net.WebUtility.HtmlEncode(el.Type)); Response.Write("</td>");
						Response.Write("<td class='l-dt'>"); Response.Write(el.Date.ToString("G", Response.Request.EndPoint.SlotCulture)); Response.Write("</td>");
						Response.Write("<td class='l-li'>"); Response.Write(System.Net.WebUtility.HtmlEncode(el.MainTag)); Response.Write("</td>");
						Response.Write("<td class='l-li'>"); Response.Write(System.Net.WebUtility.HtmlEncode(el.PrecisionTag)); Response.Write("</td>");
						// The message cell's CSS class is the entry's type, so styles can differ
						// by severity.
						Response.Write("<td class='"); Response.Write(System.Net.WebUtility.HtmlEncode(el.Type)); Response.Write("'><code>"); Response.Write(System.Net.WebUtility.HtmlEncode(el.Message)); Response.Write("</code></td>");
						Response.WriteLine("</tr>");
					}
					
					Response.WriteLine("</tbody></table>");
					PushPager(Response, "page", NoPage, (int)Math.Ceiling((double)NbSelectedLogs / (double)MAX_ENTRY_BY_PAGE));
					Response.WriteLine("</div>");
				}
			}
			catch (Exception e)
			{
				// Any failure ends here, including the missing-file case above. Markup already
				// written stays in the response, and the outer div is still closed below.
				PushError(Response, 
							LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Une erreur s'est produite lors de l'interrogation du fichier de journalisation :"),
							e);
			}
			Response.WriteLine("</div>"); 
		}
		
		/// <summary>
		/// One parsed log line. OnErr marks a line whose fields could not all be parsed.
		/// </summary>
		public class EntryLog
		{
			public readonly bool OnErr = false;
			public readonly int Index;
			public readonly DateTime Date;
			public readonly string MainTag;
			public readonly string Type;
			public readonly string Message;
			public readonly string PrecisionTag = "";
			public EntryLog(int Index, string[] args)
			{
				this.Index = Index;
				// Valeurs par défaut:
				try
				{
					// Assignment order matters for the catch: if the date does not match the "u"
					// pattern, Type is already set but MainTag is not, so MainTag becomes "?"
					// while Type keeps its value.
					Type = args[2].Trim();
					Date = DateTime.ParseExact(args[0].Trim(), "u", LoadPack.CurrentCulture);
					Message = args[3];
					MainTag = args[1].Trim();
				}
				catch
				{
					OnErr = true;
					// On failure the message is rebuilt from every field, each prefixed by " | ",
					// so the raw content is still shown.
					Message = ""; 
					foreach(string s in args)
						Message += " | " + s;
					if (Type == null)
						Type = "?";
					// An unparsed Date is still DateTime's default of year 1, which this test
					// catches and replaces with the current time.
					if (Date.Year < 2001)
						Date = DateTime.Now;
					if (MainTag == null)
						MainTag = "?";
				}
				// Détection des comptes endpoints:
				try
				{
					// Example: "EP/abc" becomes MainTag "EP" and PrecisionTag "abc", and any
					// segments after the second are dropped. Tags starting with "Slot" are split
					// the same way.
					if (MainTag.StartsWith("EP/") || MainTag.StartsWith("DQM/"))
					{
						string[] s = MainTag.Split('/');
						MainTag = s[0];
						if (s.Length > 1)
							PrecisionTag = s[1];
					}
					if (MainTag.StartsWith("Slot"))
					{
						string[] s = MainTag.Split('/');
						MainTag = s[0];
						if (s.Length > 1)
							PrecisionTag = s[1];
					}
				}
				catch
				{
				}
			}
		}
	}
	
	/// <summary>
	/// The same page with the log file read backwards through the Sens override.
	/// </summary>
	public class WebPluginSysInfoInvertLogs : WebPluginSysInfoLogs
	{
		protected override bool Sens()
		{ return false; }
	}
}
