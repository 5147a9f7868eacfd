/*
 * Builds the HTML page that lists every current connection slot of the parent daemon: a title, a
 * subtitle, a connection graph and a table with one row per slot. ProcessEntry first stores the
 * daemon, the priority values and a link prefix in fields. It then writes a two-row header and
 * sorts a copy of the slots with SortSlot. The slot named by the "selected" argument is printed
 * first and the rest follow in alternating row styles. _PrintSlot reads those fields, so it only
 * gives correct output after ProcessEntry has set them for the current request.
 */
using System;
using System.Collections.Generic;


using System.Drawing.Imaging;

using VReport.Graphs;
using VReport.Reporting;
using VReport.Reporting.PrintingBasic;

using VReport.Graphs.ObjectGraphique;
using VReport.Graphs.Enumerations;
using VReport.Graphs.TypeDonnees;

using TemplateObjet.API;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using TemplateObjet.ParamsControl.Value;

using RepCommon.Utilitaires;

using RepDaemon;
using RepDaemon.EmbeddedWeb;
using RepDaemon.Threads.RepUtils;
using NetworkLayer.Comm;

namespace RepDaemon.EmbeddedWeb.WebPluginSysInfo {
	public class WebPluginSysInfoSlotsList : WebPlugin {
        /// <summary>
        /// All values of RepPriorities, refreshed on each request. Its length sets both the header
        /// colspan and the number of per-priority cells in every row, which keeps header and body
        /// columns aligned.
        /// </summary>
        private Array _priorities;

		public override void ProcessEntry(ProgressTraitment ProcessTraitment, WebResponder Responder, VNWHTTPResponse Response) {
			// Kept in a field so that _PrintSlot can ask the daemon for maximum positions and
			// protocol options.
			_parentDaemon = (RepDaemon)Response.Request.EndPoint.ParentDaemon;
            _priorities = Enum.GetValues(typeof(RepCommon.Constantes.RepPriorities));

			string graph = Response.Request.RequestArgs.Get("graph", "");

			PushTitle(Response, LoadResources.LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture, "Liste des connexions"));
			PushSubTitle(Response, LoadResources.LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture, "Sont recencées dans cette liste toutes les connexions actuelles à ce service de réplication."));

			Response.WriteLine("<div id=\"slotslist\">");
			PushGraph(Response, "connects", LoadResources.LoadPack.Translate("Courbe du nombre de connexions"));

			#region Liste html des slots

			Response.Write("<table class='border'><thead><tr>");

			Response.Write("<th class='enteteTable' rowspan='2'>");
			Response.Write(LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Id. Slot."));
			Response.Write("</th>");
			Response.Write("<th class='enteteTable' rowspan='2'>");
			Response.Write(LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Adresse réseau"));
			Response.Write("</th>");
			Response.Write("<th class='enteteTable' rowspan='2'>");
			Response.Write(LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Liaison"));
			Response.Write("</th>");
			Response.Write("<th class='enteteTable' rowspan='2'>");
			Response.Write(LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Type"));
			Response.Write("</th>");
			Response.Write("<th class='enteteTable' rowspan='2'>");
			Response.Write(LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Nom déclaré"));
			Response.Write("</th>");
			Response.Write("<th class='enteteTable' rowspan='2'>");
			Response.Write(LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Temps de connexion"));
			Response.Write("</th>");
			Response.Write("<th class='enteteTable' rowspan='2'>");
			Response.Write(LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Inactivité"));
            Response.Write("</th>");
            // The span equals the number of priorities, matching the per-priority cells written in
            // the second header row and in each body row.
            Response.Write(string.Format("<th class='enteteTable' colspan='{0}'>", _priorities.Length));
            Response.Write(LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "# Op. Envoi"));
			Response.Write("</th>");
			Response.Write("<th class='enteteTable' colspan='2'>");
			Response.Write(LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Entrée"));
			Response.Write("</th>");
			Response.Write("<th class='enteteTable' colspan='2'>");
			Response.Write(LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Sortie"));
			Response.Write("</th>");
			Response.Write("<th class='enteteTable' rowspan='2'>");
			Response.Write(LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Options de protocole"));
			Response.Write("</th>");

			Response.WriteLine("</tr><tr>");
			// Each priority column is headed by the first two characters of its localized
			// description in upper case; a description such as "Normal" becomes "NO". A
			// description shorter than two characters makes Substring throw.
			foreach ( Object priority in this._priorities ) {
				Response.Write("<th class='enteteTable'>");
				Response.Write(TemplateObjet.EnumDescription.ReturnDescription(Response.Request.EndPoint.SlotCulture, priority).Substring( 0, 2 ).ToUpper());
				Response.Write("</th>");
			}
			// The sub-columns of the two-column "Entrée" and "Sortie" groups, in the same order as
			// the cells written by _PrintSlot.
			Response.Write("<th class='enteteTable'>");
			Response.Write(LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Ops."));
			Response.Write("</th>");
			Response.Write("<th class='enteteTable'>");
			Response.Write(LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Trafic"));
			Response.Write("</th>");
			Response.Write("<th class='enteteTable'>");
			Response.Write(LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Ops."));
			Response.Write("</th>");
			Response.Write("<th class='enteteTable'>");
			Response.Write(LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Trafic"));
			Response.Write("</th>");

			Response.WriteLine("</tr></thead><tbody>");

			// The flag is flipped before each row is written, so the first unselected row gets
			// "normal", the next "twiced", and so on.
			bool classes = true;
			// Start of each address cell's anchor: a path made of two translated labels joined by
			// "|" and an open "selected=" query. _PrintSlot appends the encoded remote name and
			// closes the quote, so following the link reloads this page with that slot at the top.
			_linkProcess = "<a href='/"+LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Informations Système")+"|"+LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Connexions")+"/?selected=";
            // Sorting this copy leaves the daemon's own slot collection in its original order.
            List<VNWSlot> slotsToSort = new List<VNWSlot>();
            slotsToSort.AddRange(_parentDaemon.Slots);
			slotsToSort.Sort(SortSlot);

			string selectedSlotName = Response.Request.RequestArgs.Get("selected", "");
			// Slots are matched on RemoteName. Every match is printed as "selected", but only the
			// last match is removed from the list, so with duplicate names the earlier matches
			// appear again in the main loop.
			if (selectedSlotName != "") {
                VNWSlot oldSlot = null;
                foreach (VNWSlot rep in slotsToSort) {
					if (rep.RemoteName == selectedSlotName) {
						_PrintSlot(Response, "selected", rep);
						oldSlot = rep;
					}
				}
				if (oldSlot != null) {
					slotsToSort.Remove(oldSlot);
					oldSlot = null;
				}
			}

            foreach(VNWSlot rep in slotsToSort) {
				classes = !classes;
				if (classes) {
					_PrintSlot(Response, "twiced", rep);
				} else {
					_PrintSlot(Response, "normal", rep);
				}
			}

			Response.WriteLine("</tbody></table>");
			Response.WriteLine("<p><i>Notes&nbsp;:</i> le trafic est en temps réel, les opérations/s sont échantillonnées sur 5 secondes.</p>");
			Response.WriteLine("</div>");

			#endregion Liste html des slots
        }

        /// <summary>
        /// Orders Replication sessions first and Adaptation sessions last. Sessions of any other
        /// mode, or of the same mode, are ordered by SlotName with a culture-sensitive CompareTo.
        /// Equal names fall back to Id with the lower Id first, and the method never returns 0.
        /// Every slot must carry RepSessionData in ContextData, otherwise the cast throws.
        /// </summary>
        private int SortSlot(VNWSlot S1, VNWSlot S2)
        {
            RepSessionData s1Data = (RepSessionData)S1.ContextData;
            RepSessionData s2Data = (RepSessionData)S2.ContextData;
            // Mode comparison is made only when the two sessions are in different modes. When both
            // are in the same mode, control falls through to the name comparison.
            if (s1Data.SessionMode != s2Data.SessionMode)
            {
                // A mode other than these two on the first side reaches the checks on the second
                // side. For example, Other versus Adaptation returns -1, so Adaptation still sorts
                // after it.
                if ((s1Data.SessionMode == RepCommon.Utilitaires.SessionType.Replication))
                {
                    return -1;
                }
                if ((s1Data.SessionMode == RepCommon.Utilitaires.SessionType.Adaptation))
                {
                    return 1;
                }
                if ((s2Data.SessionMode == RepCommon.Utilitaires.SessionType.Replication))
                {
                    return 1;
                }
                if ((s2Data.SessionMode == RepCommon.Utilitaires.SessionType.Adaptation))
                {
                    return -1;
                }
            }
            int rc = S1.SlotName.CompareTo(S2.SlotName);
            if (rc == 0)
            {
                if (S1.Id < S2.Id)
                    return -1;
                else
                    return 1;
            }
            return rc;
        }

		private string _linkProcess = "";
        private RepDaemon _parentDaemon;

		/// <summary>
		/// Null or empty input is returned unchanged. The apostrophe is always turned into
		/// &amp;#39; because the generated markup uses single-quoted attributes, such as the href
		/// built from _linkProcess.
		/// </summary>
		private static string HtmlText(string value) {
			if (string.IsNullOrEmpty(value)) {
				return value;
			}
			return System.Net.WebUtility.HtmlEncode(value).Replace("'", "&#39;");
		}
		/// <summary>
		/// Writes one table row whose cells must follow the header order: id, address link, link
		/// type, session type, declared name, connection time, idle time, one cell per priority,
		/// then input ops and traffic, output ops and traffic, and options.
		/// </summary>
		private void _PrintSlot(VNWHTTPResponse Response, string classe, VNWSlot slot) {
            RepSessionData Session = (RepSessionData)slot.ContextData;
			RepCommon.Utilitaires.RepSessionData.RepPart RepService = Session.Service;
            RepCommon.Utilitaires.RepSessionData.TAPart TAService = Session.TA;

            Response.Write("<tr class='" + classe + "'>");
			// Id. de Slot
			Response.Write("<td class='slotid'>");
			Response.Write(slot.Id.ToString());
			Response.WriteLine("</td>");
			// Adresse IP
			Response.Write("<td>");
			// The encoded remote name goes into the href and again as the link text.
			Response.Write(_linkProcess);
            Response.Write(HtmlText(slot.RemoteName));
			Response.Write("'>");
			Response.Write(HtmlText(slot.RemoteName));
			Response.WriteLine("</a></td>");
			// Proto
			Response.Write("<td>");
			// The link cell reads security_network_ip. For example, an encrypted WAN IPv6 slot on
			// a network not marked sure gives the method description, then "_WAN_6". An
			// unencrypted LAN IPv4 slot gives "U_LAN_" with a trailing underscore, and an
			// encrypted slot on a sure network gives "N".
			string strW6 = "";
            if (slot.IsIPv6)
            {
				strW6 = "6";
			}
			string strSecure = "";
			string strWAN = "";
            if ( slot.EndPointCaps.IsOutsideLAN ) {
				strWAN = "WAN";
			} else {
				strWAN = "LAN";
			}
            // This flag overrides the LAN/WAN label chosen just above.
            if (slot.EndPointCaps.IsFromVEGA)
            {
                strWAN = "VEGA";
            }
            if ( slot.EndPointCaps.CryptingMethod != VNWCryptingMethod.None ) {
                if (!slot.EndPointCaps.IsNetworkSure)
                {
					strSecure = EnumDescription.ReturnDescription(slot.EndPointCaps.CryptingMethod).ToUpper();
				} else {
					strSecure = "N";
				}
			} else {
				strSecure = "U";
			}
			Response.Write(strSecure + "_" + strWAN + "_" + strW6);
			Response.WriteLine("</td>");
			Response.Write("<td>");
            // HTTP takes precedence. Otherwise only logged-in sessions get a type: "Réplication"
            // when a Service part exists, or the WorkingAs description for a TA part. That
            // description is prefixed with the maintenance level and followed by the session id
            // when a maintenance session is set.
            if (slot.IsHTTPConnection)
            {
				Response.Write(LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "HTTP"));
            } else if (Session.bIsLoggued) {
				if ( RepService != null ) {
					Response.Write(LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Réplication"));
                } else if (TAService != null) {
                    if (Session.MaintenanceSessionId != null)
                    {
                        Response.Write("MAINT_");
                        Response.Write(Convert.ToString(Session.MaintenanceLevelAccess));
                        Response.Write(" ");

                        Response.Write(EnumDescription.ReturnDescription(Response.Request.EndPoint.SlotCulture, TAService.WorkingAs));
                        Response.Write("<br/><small>");
                        Response.Write(HtmlText(Convert.ToString(Session.MaintenanceSessionId)));
                        Response.Write("</small>");
                    }
                    else
                    {
                        Response.Write(EnumDescription.ReturnDescription(Response.Request.EndPoint.SlotCulture, TAService.WorkingAs));
                    }
				} else {
					Response.Write(LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "n/a"));
				}
			} else {
				Response.Write(LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "n/a"));
			}			
            Response.WriteLine("</td>");

            Response.Write("<td>");
            // The declared name is the service name with its remote NUR for replication sessions,
            // or the formatted username for TA sessions. Anything else shows "n/a".
            if (Session.bIsLoggued)
            {
				if ( RepService != null ) {
					Response.Write( HtmlText(RepService.ServiceName) );
					Response.Write("&nbsp;(");
					Response.Write(LoadResources.LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture, "NUR {0}", RepService.RemoteNUR));
					Response.Write(")");
				} else if ( TAService != null ) {
					Response.Write( HtmlText(FormatString.StylePrenom(TAService.Username)) );
				} else {
					Response.Write(LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "n/a"));
				}			
            }
            else
            {
				Response.Write(LoadResources.LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "n/a"));
			}
			Response.WriteLine("</td>");

			// Duree de connexion
			Response.Write("<td>");
            // Elapsed time is measured against the local clock, DateTime.Now.
            Response.Write(LoadResources.LoadPack.FormatDuration(DateTime.Now - slot.ConnectionDate));

			Response.WriteLine("</td>");
			Response.Write("<td>");
            Response.Write(LoadResources.LoadPack.FormatDuration(slot.IdleSince));

			Response.WriteLine("</td>");

			bool bMsgStats = false;

			// Backlog cells are only filled for logged-in, non-HTTP replication sessions. For each
			// priority, "(?)" marks a cache still loading. When operations are waiting and the
			// slot's position is nonzero, the cell shows the daemon maximum minus that position,
			// for example 1500 - 1200 = 300. The subtraction is only made when the maximum is
			// greater, because the values are unsigned.
			if (!slot.IsHTTPConnection && Session.bIsLoggued && RepService != null) {
				bMsgStats = true;
				RepJobsSenderCache jobsCache = RepService.SendSupplier;

				foreach ( RepCommon.Constantes.RepPriorities priohere in this._priorities ) {
					Response.Write("<td class=\"ttr\">");
					if ( jobsCache.IsLoadingCache(priohere) ) {
						Response.Write("(?)&nbsp;");
					}
					if ( jobsCache.HaveOperationToSend(priohere) ) {
						UInt64 LOA = RepService.SendSupplier.GetOAPosition(priohere);
						if ( LOA > 0 ) {
							UInt64 lastLOA = _parentDaemon.GetMaxLOA(priohere);

							if ( lastLOA > LOA ) {
								Response.Write((lastLOA - LOA).ToString());
							}
						}
					}
					Response.Write("</td>");
				}
			}
			// Other rows get the same number of empty cells so that the later columns stay under
			// their headers.
			if ( !bMsgStats ) {
				foreach ( Object priority in _priorities ) {
					Response.Write("<td class=\"ttr\"></td>");
				}
			}
			Response.Write("<td class=\"ttr\">");

			// Input operations per second exist only for replication sessions. A zero rate leaves
			// the cell empty.
			if (RepService != null) {
				double valOps = RepService.OpInStats.ValuePerSecond;
				if (valOps > 0) {
					Response.Write(string.Format(Response.Request.EndPoint.SlotCulture, "{0:F2}&nbsp;op/s", valOps));
				}
			}
			Response.WriteLine("</td>");

			Response.Write("<td class=\"ttr\">");
            // The receive rate is scaled by 8/1000 to the kb/s shown. For example, 2500 per second
            // gives 20.00. Zero leaves the cell empty.
            double value = slot.Stats.Receive.VolumeTransmitted.ValuePerSecond * 8 / 1000;
			if (value > 0) {
				Response.Write(string.Format(Response.Request.EndPoint.SlotCulture, "{0:F2}&nbsp;kb/s", value));
			}
			Response.WriteLine("</td>");

			Response.Write("<td class=\"ttr\">");
			if (RepService != null) {
				double valOps = RepService.OpOutStats.ValuePerSecond;
				if (valOps > 0) {
					Response.Write(string.Format(Response.Request.EndPoint.SlotCulture, "{0:F2}&nbsp;op/s", valOps));
				}
			}
			Response.WriteLine("</td>");

			Response.Write("<td class=\"ttr\">");
            value = slot.Stats.Send.VolumeTransmitted.ValuePerSecond * 8 / 1000;
			if (value > 0) {
				Response.Write(string.Format(Response.Request.EndPoint.SlotCulture, "{0:F2}&nbsp;kb/s", value));
			}
			Response.WriteLine("</td>");

			Response.Write("<td class=\"options\">");
			// The options text is written as returned, without passing through HtmlText.
			Response.Write(_parentDaemon.GetOptions(slot));
			Response.WriteLine("</td>");

			Response.WriteLine("</tr>");
		}
	}
}
