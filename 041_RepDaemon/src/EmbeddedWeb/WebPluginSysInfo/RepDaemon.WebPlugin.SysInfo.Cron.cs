/*
 * Renders the scheduled-task page. It writes the table header first, then runs one query over
 * active crontab rows joined to their active replicator, and writes one row per result from the
 * reader's data callback. The connection is taken under the daemon's general process rather than
 * the request's, and is returned in the finally. If no connection is obtained, a message is
 * written inside the table. Query failures are swallowed, which leaves the header and any rows
 * already written. The table is closed in every case.
 */
using RepDaemon.EmbeddedWeb;
using System.Data;
using System.Net;
using RepGestionSQL;
using TemplateObjet;
using LoadResources;
using TemplateObjet.API;
using RepCommon.Main;
using NetworkLayer.Comm;

namespace RepDaemon.EmbeddedWeb.WebPluginSysInfo
{
	class WebPluginSysInfoCronTab : WebPlugin
	{
		public override void ProcessEntry(ProgressTraitment ProcessTraitment, WebResponder Responder, VNWHTTPResponse Response)
		{
			RepDaemon Pserveur = (RepDaemon)Response.Request.EndPoint.ParentDaemon;
			this.PushTitle(Response, LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture, "Informations sur les tâches automatisées"));
			this.PushSubTitle(Response, LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture, "La section suivante présente les tâches automatisées du système :"));
			//table finale
			Response.WriteLine("<table class='border'><tr><th class='enteteTable'>" + LoadPack.Translate("Réplicateur") + "</th>");
			Response.WriteLine("<th class='enteteTable'>" + LoadPack.Translate("Nom") + "</th>");
			Response.WriteLine("<th class='enteteTable'>" + LoadPack.Translate("Tâche") + "</th>");
			Response.WriteLine("<th class='enteteTable'>" + LoadPack.Translate("Prochaine exécution") + "</th>");
			Response.WriteLine("<th class='enteteTable'>" + LoadPack.Translate("Dernière exécution") + "</th></tr>");
			try
			{
				// Uses the daemon-wide process with a wait of 1000. An exception here goes to the
				// outer catch.
				IDbConnection dbc = Pserveur.SqlPool.GetConnection(Pserveur._GeneralRepDaemonTraitment, 1000);
				try
				{
					// Sorted by replicator, then by next execution with the latest first. The
					// condition on r.quarantaine also drops crontab rows that have no matching
					// replicator, because the LEFT JOIN yields NULL there and NULL = 0 is not
					// true.
					SQLDirectReader reader = new SQLDirectReader(dbc, "SELECT r.url, r.port, libelle, operation, nextexecution, lastexecution FROM crontab AS c LEFT JOIN rep_replicateur AS r ON (c.no_rep_replicateur = r.no_rep_replicateur) WHERE c.quarantaine = 0 AND r.quarantaine = 0 ORDER BY c.no_rep_replicateur, nextexecution DESC");
					// The handler runs inside Execute below, so every row is written before the
					// connection is returned.
					reader.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult SqlDataResult) => {
						while(SqlDataResult.DataReader.Read())
						{
							Response.Write("<tr>");
							Response.Write("<td class='caseTitre'>");
								// URL and port are joined as host:port and encoded together.
								Response.Write(WebUtility.HtmlEncode(SqlDataResult.DataReader.GetString(0) + ":" + SqlDataResult.DataReader.GetString(1)));
							Response.Write("</td>");
							Response.Write("<td class='case'>");
								// The name goes through FormatString.Style rather than HtmlEncode.
								Response.Write(FormatString.Style(SqlDataResult.DataReader.GetString(2)));
							Response.Write("</td>");
							Response.Write("<td class='case'>");
								Response.Write(WebUtility.HtmlEncode(SqlDataResult.DataReader.GetString(3)));
							Response.Write("</td>");
							Response.Write("<td class='case'>");
								Response.Write(WebUtility.HtmlEncode(SqlDataResult.DataReader.GetString(4)));
							Response.Write("</td>");
							Response.Write("<td class='case'>");
								Response.Write(WebUtility.HtmlEncode(SqlDataResult.DataReader.GetString(5)));
							Response.Write("</td>");
							Response.Write("</tr>");
						}
					};
					reader.Execute(Pserveur._GeneralRepDaemonTraitment);
				}
				catch {}
				finally
				{
					Pserveur.SqlPool.Delock(dbc);
				}
			}
			catch
			{
					Response.Write("<p>");
						Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Informations non disponibles (base de données injoignable!)"));
					Response.Write("<p>");
			}
			Response.WriteLine("</table><br/>");
		}
	}
}
