/*
 * Base class for the embedded web pages. Each subclass renders one page in ProcessEntry, and the
 * Push helpers append HTML fragments (headings, paragraphs, error blocks, graph panels) straight
 * to the response, in the order they are called. The helpers write their text arguments without
 * HTML encoding, so any encoding is left to the caller. The only state is the graph counter, which
 * gives each graph image written by this instance its own id.
 */
using System;
using LoadResources;
using NetworkLayer.Comm;
using TemplateObjet;

namespace RepDaemon.EmbeddedWeb
{
	public abstract class WebPlugin
	{
		/// <summary>
		/// Belongs to the plugin instance and is never reset, so ids keep growing across every page
		/// this instance renders.
		/// </summary>
		private int _NbGraph = 0;
		
		/// <summary>
		/// Called for each request to write the page body into Response.
		/// </summary>
		public abstract void ProcessEntry(ProgressTraitment ProcessTraitment, WebResponder Responder, VNWHTTPResponse Response);
		
		/// <summary>
		/// Writes the one-day graph image and three links whose onclick swaps the image source
		/// between the -1d, -1w and -1m variants. Example: a first call with Graph "cpu" gives the
		/// id graph0 and the src /graph/cpu-1d.png/.
		/// </summary>
		public void PushGraph(VNWHTTPResponse Response, string Graph, string Legend)
		{
			string f = "graph";
			string ident;
			// Post-increment, so the first call yields "graph0" and the next "graph1".
			ident = f + _NbGraph++;
			Response.Write("<div class=\"graphs\">");
				Response.Write("<img id=\"");
					Response.Write(ident);
				Response.Write("\"");
				Response.Write(" src=\"/graph/");
				Response.Write(Graph);
				Response.Write("-1d.png/\" alt=\"");
				Response.Write(Legend);
				Response.Write("\"/>");
				Response.Write("<p>");
					Response.Write(Legend);
					Response.Write(" ");
					// The onclick script reaches the image through its id used as a global name,
					// so ids must be unique within the page.
					Response.Write("<a href=\"#\" onclick=\"");Response.Write(ident);Response.Write(".src='/graph/");Response.Write(Graph);Response.Write("-1d.png/'\">");Response.Write(LoadPack.Translate("24h."));Response.Write("</a>");
					Response.Write(" - ");
					Response.Write("<a href=\"#\" onclick=\"");Response.Write(ident);Response.Write(".src='/graph/");Response.Write(Graph);Response.Write("-1w.png/'\">");Response.Write(LoadPack.Translate("1sem."));Response.Write("</a>");
					Response.Write(" - ");
					Response.Write("<a href=\"#\" onclick=\"");Response.Write(ident);Response.Write(".src='/graph/");Response.Write(Graph);Response.Write("-1m.png/'\">");Response.Write(LoadPack.Translate("1mois"));Response.Write("</a>");
				Response.Write("</p>");
			Response.Write("</div>");
		}
		
		/// <summary>
		/// Writes the title, then one line for each exception in the InnerException chain,
		/// outermost first, with newlines in the stack trace turned into &lt;br/&gt;.
		/// </summary>
		public void PushError(VNWHTTPResponse Response, string Title, Exception Ex)
		{
			Response.WriteLine("<div class=\"err\">");
				Response.Write("<p class=\"err-title\">");
					Response.Write(Title);
				Response.WriteLine("</p>");
				for(Exception e = Ex; e != null; e = e.InnerException)
				{
					Response.Write("<p class=\"err-line\">");
						Response.Write(e.Message);
						Response.Write("<span class=\"err-source\">");
							Response.Write(e.StackTrace.Replace("\n", "<br/>"));
						Response.WriteLine("</span></p>");
				}
		}
		
		/// <summary>
		/// Level is written as given, so 2 gives &lt;h2 class='h'&gt;Title&lt;/h2&gt;.
		/// </summary>
		public void PushH(VNWHTTPResponse Response, int Level, string Title)
		{
			Response.Write("<h");
				Response.Write(Level.ToString());
				Response.Write(" class='h'>");
					Response.Write(Title);
				Response.Write("</h");
				Response.Write(Level.ToString());
			Response.Write(">");
		}
		
		public void PushP(VNWHTTPResponse Response, string Data)
		{
			Response.Write("<p>");
				Response.Write(Data);
			Response.Write("</p>");
		}
		
		public void PushTitle(VNWHTTPResponse Response, string Data)
		{
			// Page titles are level-2 headings.
			this.PushH(Response, 2, Data);
		}
		
		public void PushSubTitle(VNWHTTPResponse Response, string Data)
		{
			Response.Write("<p class='subtitle'>");
				Response.Write(Data);
			Response.Write("</p>");
		}
	}
}
