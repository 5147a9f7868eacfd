/*
 * Renders the replication clean-map page. It borrows a pooled SQL connection and reads which
 * replication services hold back purging of the operation table, along with the oldest operation.
 * It returns the connection and then writes two side-by-side tables. The main table lists each
 * service with its map date and one column per RepPriorities value. The side table shows the
 * oldest operation and the services blocking its purge. If no connection is obtained, only a
 * message is written.
 */
using System;
using System.Net;
using RepDaemon.EmbeddedWeb;
using System.Data;
using RepGestionSQL;
using TemplateObjet.API;
using LoadResources;
using TemplateObjet;
using RepCommon.Main;
using RepGestionBase.Replication.Utilities;
using NetworkLayer.Comm;

namespace RepDaemon.EmbeddedWeb.WebPluginSysInfo
{
	public class WebPluginSysInfoCarteReplication : WebPlugin
	{
		public override void ProcessEntry(ProgressTraitment ProcessTraitment, WebResponder Responder, VNWHTTPResponse Response)
		{
			// The daemon that owns the endpoint supplies the SQL pool and the configuration used
			// below.
			RepDaemon Pserveur = (RepDaemon)Response.Request.EndPoint.ParentDaemon;
			this.PushTitle(Response, LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture, "Cartographie du nettoyage de la réplication"));
			this.PushSubTitle(Response, LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture, "Liste des services de réplication génants la purge de la table opération"));
			IDbConnection dbc = null;
			try{
			// Any exception from the pool leaves dbc null, which skips all the rendering below.
			dbc = Pserveur.SqlPool.GetConnection(ProcessTraitment, 2000);}
			catch
			{
				Response.Write("Aucune connexion SQL disponible");
			}
			if(dbc != null)
			{
				PriorityOPID opm = PriorityOPID.Empty;
				RepMap.CleanBarrierResult[] fleg = null;
				// Both reads finish before the connection is handed back. The finally releases it
				// even if one throws, and the exception then leaves ProcessEntry.
				try{
					fleg = RepMap.CheckCleanBarrier(ProcessTraitment, dbc);
					using(var conteneur = RepGestionBase.DisposableContexteReplicateur.Init(ProcessTraitment, Pserveur.CreateEnvironment(), dbc)){
					// The replicator context is disposed before the connection is released in the
					// finally.
					opm = RepMap.GetOldestOperation(conteneur, -1);}
				} finally {
					Pserveur.SqlPool.Delock(dbc);
				}
				
				
				//table
				Response.Write("<table border='0'><tr><td valign='top'>");
				
				//table principale
				Response.Write("<table class='border'>");
				Response.Write("<tr>");
					Response.Write("<th rowspan='2' class='enteteTable'>" + LoadPack.Translate("URL") + "</th>");
					Response.Write("<th rowspan='2' class='enteteTable'>" + LoadPack.Translate("Date de la carte") + "</th>");
					// colspan equals the number of RepPriorities values, so this header spans the
					// one column per priority written in the next row.
					Response.Write("<th colspan='" + Enum.GetValues(typeof(RepCommon.Constantes.RepPriorities)).Length.ToString() + "' class='enteteTable'>" + LoadPack.Translate("Opérations depuis carte") + "</th>");
				Response.Write("</tr>");
				Response.Write("<tr>");
				foreach(RepCommon.Constantes.RepPriorities p in Enum.GetValues(typeof(RepCommon.Constantes.RepPriorities)))
				{
					// The header is the first two characters of the priority's description in
					// upper case. Substring throws if a description is shorter than two
					// characters.
					Response.Write("<th class='enteteTable'>" + TemplateObjet.EnumDescription.ReturnDescription(p).Substring(0,2).ToUpper() + "</th>");
				}
				Response.Write("</tr>");
				foreach(RepMap.CleanBarrierResult item in fleg)
				{
					Response.Write("<tr>");
						Response.Write("<th class='caseTitre'>");
						Response.Write(WebUtility.HtmlEncode(item.URL));
						Response.Write(":");
						Response.Write(item.Port.ToString());
					Response.Write("</th>");
						Response.Write("<td class='case'>");
						Response.Write(item.MapDate.ToShortDateString());
						Response.Write(" ");
						Response.Write(item.MapDate.ToShortTimeString());
					Response.Write("</td>");
						// One cell for each entry of OpEnRetards. The cells line up under the
						// priority headers only when the array holds one entry per priority, in
						// enum order.
						foreach(ulong wopid in item.OpEnRetards)
						{
								Response.Write("<td class='case'>");
								Response.Write(wopid.ToString());
							Response.Write("</td>");
						}
					Response.Write("</tr>");
					Response.WriteLine("");
				}
				Response.Write("</table>");
				Response.Write("</td><td valign='top'>");
				//table informations complémentaires
				Response.Write("<table class='border'>");
				Response.Write("<tr>");
					Response.Write("<th colspan='2' class='enteteTable'>" + LoadPack.Translate("Informations diverses") + "</th>");
				Response.Write("</tr>");
				Response.Write("<tr>");
					Response.Write("<th class='caseTitre'>" + LoadPack.Translate("Plus ancienne opération") + "</th>");
					Response.Write("<td class='case'>");
					Response.Write(opm.HumanFormat());
					Response.Write("</td>");
				Response.Write("</tr>");
				Response.Write("<tr>");
					Response.Write("<th class='caseTitre'>" + LoadPack.Translate("Purge bloquée par les services") + "</th>");
					Response.Write("<td class='case'>");
					// Filters the barrier list already loaded against the oldest operation,
					// without going back to the database.
					RepMap.CleanBarrierResult[] bserv = RepMap.CheckCleanBarrierForAnOp(fleg, opm);
					// Shows "none" when nothing blocks, or when the only blocking service is this
					// daemon itself, matched on HostName and ListenPort.
					if(bserv == null || bserv.Length == 0 || (bserv.Length == 1 && bserv[0].URL == Pserveur.Config.HostName && bserv[0].Port == Pserveur.Config.ListenPort))
					{
						Response.Write(LoadPack.Translate("Aucun"));
					}
					else
					{
						foreach(RepMap.CleanBarrierResult serv in bserv) 
						{
							Response.Write("* ");
							Response.Write(WebUtility.HtmlEncode(serv.URL + ":" + serv.Port.ToString()));
							Response.Write("<br/>");
						}
					}
					Response.Write("</td>");
				Response.Write("</tr>");
				Response.Write("</table>");
				Response.Write("</tr></table>");
			}
		}
	}
}
