/*
 * Builds the HTML status page of the replication daemon. ProcessEntry writes it straight to the
 * response, so the order of the Write calls is the order of the HTML. The page is a two-cell outer
 * table. The left cell holds the interconnection state, database facts, timestamps and queue
 * counts. The right cell holds the per-direction operation rates, drawn through RenderLine, and a
 * list of non-quarantined replicators read from the rep_replicateur table. All data comes from the
 * RepDaemon behind the request's endpoint. Queue stats are fetched once and reused, and the SQL
 * connection borrowed for the replicator list is handed back in a finally block.
 */
using System;
using System.Data;
using TemplateObjet;
using TemplateObjet.EmbeddedHttpServer;
using System.Text;
using RepCommon;
using RepDaemon;
using RepSynchro;
using NetworkLayer.Comm;
using NetworkLayer.Databases;
using NetworkLayer.Stats;
using System.Web;
using LoadResources;
using RepGestionSQL;
using RepGestionBase;

namespace RepDaemon.EmbeddedWeb.WebPluginSysInfo
{
	/// <summary>
	/// Web plugin that answers one request by writing the replication status page to the response.
	/// </summary>
	public class WebPluginSysInfoReplication : WebPlugin
	{
		/// <summary>
		/// Writes one table row: the label in a header cell, then the rates of all given counters
		/// summed into two cells. Alt, when non-null, is used as the row class and overrides
		/// Alternate; otherwise Alternate picks 'altlink' or no class. For example, counters with
		/// QtyPerSecond 1.5 and 2.25 give "3.75 op/s". With no counters both sums stay 0, so the
		/// row reads "0.00 op/s".
		/// </summary>
		private void RenderLine(WebResponder Responder, VNWHTTPResponse Response, string StatsName, string Alt, bool Alternate, params NWStatsQtySize[] Stats)
		{
			// An explicit class wins over striping; every call in this file passes null here, so
			// striping alone decides.
			if (Alt != null)
			{
				Response.Write("<tr class='" + Alt + "'>");
			}
			else if (Alternate)
			{
				Response.Write("<tr class='altlink'>");
			}
			else
			{
				Response.Write("<tr>");
			}

			Response.Write("<th class='enteteTable'>");
			Response.Write(StatsName);
			Response.Write("</th>");

			// Accumulators for the params counters, so one row can show the total of several
			// directions.
			double qtyps = 0;
			double sizeps = 0;

			foreach (var s in Stats)
			{
				qtyps += s.QtyPerSecond;
				sizeps += s.SizePerSecond;
			}

			Response.Write("<td class='ttr'>");
			Response.Write(string.Format("{0:F2} op/s", qtyps));
			Response.Write("</td>");
			Response.Write("<td class='ttr'>");
			// The summed byte rate is formatted by the shared size formatter rather than as a raw
			// number.
			Response.Write(LoadPack.FormatSize(false, sizeps));
			Response.Write("</td>");
			Response.Write("</tr>");
		}

		/// <summary>
		/// Assembles the full page in one pass. Sections whose data is not ready fall back to
		/// placeholder text such as "Calcul en cours..." instead of failing. The SQL-backed
		/// replicator list is the only part guarded by try/catch.
		/// </summary>
		public override void ProcessEntry(ProgressTraitment ProcessTraitment, WebResponder Responder, NetworkLayer.Comm.VNWHTTPResponse Response)
		{
			// The endpoint's parent daemon is cast to RepDaemon; a different daemon type makes
			// this cast throw before anything is written.
			RepDaemon App = (RepDaemon)Response.Request.EndPoint.ParentDaemon;

			PushTitle(Response, LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture, "Informations sur la réplication"));
			PushSubTitle(Response, LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture, "Ci-dessous sont présentées des informations concernant la propagation des informations via le système de réplication."));



			// Outer layout table: the first cell takes the summary tables, and the cell opened
			// later holds the operation and replicator tables.
			Response.Write("<table border='0'>");
			Response.Write("<tr>");
			Response.Write("<td valign='top'>");

			// interconnexion
			Response.Write("<table class='border'><tr><th class='enteteTable' colspan='2' >");
			Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Interconnexion"));
			Response.WriteLine("</th></tr>");

			Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "N.U.R. Local") + "</td><td class='case'>" + string.Format("<strong>{0}</strong> - {1}:{2}", App.Environment.NUR, App.Config.HostName, App.Config.ListenPort) + "</td></tr>");

			// A master node has no parent, so the remote side shows as supervisor/end of chain and
			// outgoing propagation as n/a; only the receive status varies.
			if (App.Config.IsMasterRep)
			{
				Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "N.U.R. Distant") + "</td><td class='case'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Superviseur/Fin de chaîne") + "</td></tr>");
				Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Propagation des données") + "</td><td class='case'>n/a</td></tr>");
				if (App.Synchronoton.PropagatingDataReceive)
				{
					Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Réception des données") + "</td><td class='case'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Activée") + "</td></tr>");
				}
				else
				{
					Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Réception des données") + "</td><td class='case'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "En pause") + "</td></tr>");
				}
			}
			else
			{
				// A positive RemoteNUR means a parent is known and connected; zero or less falls
				// to the "not connected" branch with a reconnection countdown.
				if (App.Synchronoton.RemoteNUR > 0)
				{
					string ConnEtat = string.Format("<strong>{0}</strong> - {1}:{2}", App.Synchronoton.RemoteNUR, App.Synchronoton.RemoteNURName, App.Synchronoton.RemoteNURPort);
					Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "N.U.R. Distant") + "</td><td class='case'>" + ConnEtat + "</td></tr>");

					// Suffix noting that the parent refuses data. It is concatenated before
					// Translate, so the lookup key is the combined text, e.g. "Fonctionne, sauf
					// vers superviseur".
					string sauf = "";
					if (App.Synchronoton != null && !App.Synchronoton.ParentAcceptingDataSend)
					{
						sauf += ", " + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "sauf vers superviseur");
					}

					if (App.Synchronoton.PropagatingDataSend)
					{
						Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Propagation des données") + "</td><td class='case'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Fonctionne" + sauf) + "</td></tr>");
					}
					else
					{
						Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Propagation des données") + "</td><td class='case'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "En pause" + sauf) + "</td></tr>");
					}

					// Reset so the send-side note does not carry into the receive row.
					sauf = "";

					if (App.Synchronoton != null && !App.Synchronoton.ParentAcceptingDataReceive)
					{
						sauf += ", " + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "sauf du superviseur");
					}

					if (App.Synchronoton.PropagatingDataReceive)
					{
						Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Réception des données") + "</td><td class='case'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Fonctionne" + sauf) + "</td></tr>");
					}
					else
					{
						Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Réception des données") + "</td><td class='case'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "En pause" + sauf) + "</td></tr>");
					}
				}
				else
				{
					// Builds the remote cell for the disconnected case: a notice plus a small
					// countdown to the next reconnection attempt.
					string ConnEtat = LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Non connecté!") + "<br/><small>";

					// The remaining time goes negative once the reconnection date has passed.
					TimeSpan ts = App.Synchronoton.NextReconnectionDate - DateTime.Now;

					// Under one second, a countdown is pointless, so the "immediate" text is
					// shown. For example, 0.4 s left or a past date gives "Reconnexion
					// immédiate...".
					if (ts.TotalSeconds < 1)
					{
						ConnEtat += LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Reconnexion immédiate...");
					}
					else
					{
						ConnEtat += LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Reconnexion dans :") + "<br/>" + LoadPack.FormatDuration(ts);
					}
					ConnEtat += "</small>";
					Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "N.U.R. Distant") + "</td><td class='case'>" + ConnEtat + "</td></tr>");
					Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Propagation des données") + "</td><td class='case'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Stoppée") + "</td></tr>");
					Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Réception des données") + "</td><td class='case'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Stoppée") + "</td></tr>");
				}

				// The review-mode progress row exists only on non-master nodes and only while
				// ModeRevue is set.
				var ModeRevue = App.Synchronoton.ModeRevue;

				if (ModeRevue != null)
				{
					Response.WriteLine("<tr><td class='caseTitre'>");
					Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Mode Revue activé !"));
					Response.Write("</td><td class='case'>");

					if (ModeRevue.ToDo == 0)
					{
						Response.Write(LoadPack.Translate("Initialisation..."));
					}
					else
					{
						Response.Write(string.Format("{0}/{1} ({2:P0})", ModeRevue.Done, ModeRevue.ToDo, (double)((double)ModeRevue.Done / (double)ModeRevue.ToDo)));
					}

					Response.WriteLine("</td></tr>");
				}
			}

			// opérations traitées/sec
			Response.Write("<tr><td class='caseTitre'>");
			Response.Write(LoadPack.Translate("Op. traitées/secs"));
			Response.Write("</td><td class='case'>");
			Response.Write(string.Format("{0:F2}", App.NbOperationsSecond));
			Response.WriteLine("</td></tr>");

			// dernier OPID
			Response.Write("<tr><td class='caseTitre'>");
			Response.Write(LoadPack.Translate("Dernier #OPID"));
			Response.Write("</td><td class='case'>");
			Response.Write(string.Format("{0}", App.CurrentOPID));
			Response.WriteLine("</td></tr>");

			// OA verrouillés
			Response.Write("<tr><td class='caseTitre'>");
			Response.Write(LoadPack.Translate("OA verrouillés"));
			Response.Write("</td><td class='case'>");
			Response.Write(string.Format("{0}", App.GetLockedOAs()));
			Response.WriteLine("</td></tr>");

			// Shows the configured maximum of concurrent operation dispatches.
			Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "# Distrib. concurrentes max.") + "</td><td class='case'><strong>" + App.Config.RemoteConfiguration.MaxConcurrentOperationsDispatch.ToString() + "</strong></td></tr>");

			// statistiques base de données
			var Stats = App.PeekQueueStats();

			// The queue stats fetched just above may be null. Each row that uses them checks for
			// null and shows a pending message instead.
			Response.Write("<tr><th class='enteteTable' colspan='2'>");
			Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Base de données"));
			Response.WriteLine("</th></tr>");

			Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Etat connexions SQL<br/><small>(Utilisées/Actives/Total dispo)</small>") + "</td>");
			// Connection counts read as used/active/limit.
			Response.Write("<td class='case'>" + App.SqlPool.NbUsedConnections + "/" + App.SqlPool.NbActiveConnections + "/");
			// A limit of 0 is displayed as the infinity entity, i.e. treated as no cap.
			if (App.SqlPool.MaxConcurrentConnect == 0)
			{
				Response.Write("&infin;</td></tr>");
			}
			else
			{
				Response.Write(App.SqlPool.MaxConcurrentConnect + "</td></tr>");
			}

			Response.Write("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Version du SGBDM") + "</td><td class='case'>");

			// Without a known server version the cell reads "Inconnue"; otherwise the database
			// type's description is followed by the version.
			if (App.SqlPool.Version_Actuelle == null)
				Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Inconnue"));
			else
				Response.Write(TemplateObjet.EnumDescription.ReturnDescription(App.SqlPool.TypeBase) + " " + App.SqlPool.Version_Actuelle.ToString());

			Response.WriteLine("</td></tr>");

			// A size of 0 is treated like missing stats, as still being computed.
			if (Stats != null && Stats.DBSize > 0)
			{
				Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Taille") + "</td><td class='case'>" + LoadPack.FormatSize(false, Stats.DBSize) + "</td></tr>");
			}
			else
			{
				Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Taille") + "</td><td class='case'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Calcul en cours...") + "</td></tr>");
			}

			// BDD_UID is parsed as an SQL datetime. A year before 2000, or any parse exception, is
			// shown as "Jamais".
			string LastGeneralSyncDate = "";
			try
			{
				DateTime LastUpdate = StringSQL.FromSQLDateTime(App.SqlPool.BDD_UID);
				if (LastUpdate.Year >= 2000)
				{
					LastGeneralSyncDate = LastUpdate.ToShortDateString() + " " + LastUpdate.ToShortTimeString();
				}
				else
				{
					LastGeneralSyncDate = LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Jamais");
				}
			}
			catch
			{
				LastGeneralSyncDate = LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Jamais");
			}
			Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Dernière sync. générale") + "</td><td class='case'>");
			Response.WriteLine(LastGeneralSyncDate);
			Response.WriteLine("</td></tr>");



			// Here the cutoff is year <= 2000, so a date in 2000 itself also reads as "Jamais";
			// later dates are shown as short date plus time.
			if (App.SqlPool.LastBackup.Year <= 2000)
			{
				Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Dernière sauvegarde") + "</td><td class='case'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Jamais") + "</td></tr>");
			}
			else
			{
				Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Dernière sauvegarde") + "</td><td class='case'>" + App.SqlPool.LastBackup.ToShortDateString() + " " + App.SqlPool.LastBackup.ToShortTimeString() + "</td></tr>");
			}

			string RestoreDate;

			// Same cutoff as the backup row, applied to the last local restore.
			if (App.SqlPool.LastRestore.Year <= 2000)
			{
				RestoreDate = LoadPack.Translate("Jamais");
			}
			else
			{
				RestoreDate = App.SqlPool.LastRestore.ToShortDateString() + " " + App.SqlPool.LastRestore.ToShortTimeString();
			}

			// On a non-master node with a sync under way, the current sync item's description is
			// appended under the restore date.
			if(!App.Config.IsMasterRep && App.SyncInProgress != ReplicatorItemInSynchro.None)
			{
				RestoreDate += "<br/><small>" + LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture, "Resync. locale : {0}", EnumDescription.ReturnDescription(App.SyncInProgress)) + "</small>";
			}

			Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Dernière resync. locale") + "</td><td class='case'>");
			Response.WriteLine(RestoreDate);
			Response.WriteLine("</td></tr>");

			// Timing section: start moment of the daemon and its uptime.
			Response.WriteLine("<tr><th class='enteteTable' colspan='2'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Relevés temporels") + "</th></tr>");
			Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "En fonctionnement depuis") + "</td><td class='case'>" + App.OnlineSince.ToLongDateString() + " " + App.OnlineSince.ToShortTimeString() + "</td></tr>");
			Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Durée de fonctionnement") + "</td><td class='case'>" + LoadPack.FormatDuration(App.OnlineTime) + "</td></tr>");
			Response.WriteLine("<tr><th class='enteteTable' colspan='2'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Relevés quantitatifs") + "</th></tr>");
			// Each of the three queue rows checks Stats separately, so all three fall back
			// together when stats are absent.
			if (Stats != null)
			{
				Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Opérations en queue") + "</td><td class='case'>" + Stats.OpQueue.Nb.ToString() + "</td></tr>");
			}
			else
			{
				Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Opérations en queue") + "</td><td class='case'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Calcul en cours...") + "</td></tr>");
			}

			if (Stats != null)
			{
				Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Taille opérations en queue") + "</td><td class='case'>" + LoadPack.FormatSize(false, Stats.OpQueue.Size) + "</td></tr>");
			}
			else
			{
				Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Taille opérations en queue") + "</td><td class='case'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Calcul en cours...") + "</td></tr>");
			}

			if (Stats != null)
			{
				Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Opérations en erreur") + "</td><td class='case'>" + Stats.OpQueue.NbErr.ToString() + "</td></tr>");
			}
			else
			{
				Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Opérations en erreur") + "</td><td class='case'>" + LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Calcul en cours...") + "</td></tr>");
			}

			Response.WriteLine("</table><br/>");

			Response.WriteLine("</td><td valign='top'>");

			// PLUGINS ET FORMAT D'ENTREE ET SORTIE
			Response.Write("<div id='slotslist'>");

			// Header of the rate table: label, quantity per second, volume per second.
			Response.Write("<table class='border'>");
			Response.Write("<tr>");
			Response.Write("<th class='enteteTable'>");
			Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Opérations"));
			Response.Write("</th>");
			Response.Write("<th class='enteteTable'>");
			Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Qté."));
			Response.Write("</th>");
			Response.Write("<th class='enteteTable'>");
			Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Volume"));
			Response.Write("</th>");
			Response.Write("</tr>");

			// Alternate flips after every row, so rows stripe correctly even when the parent rows
			// are skipped on a master node.
			bool Alternate = false;

			// The first three rows are aggregates: all five counters, then the three incoming ones
			// (TA, children, parent), then the two outgoing ones (parent, children).
			RenderLine(Responder, Response, LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Toutes"), null, Alternate, App.RepStats.NbOpReceivedFromTA, App.RepStats.NbOpReceivedFromChilds, App.RepStats.NbOpReceivedFromParent, App.RepStats.NbOpPushedToParent, App.RepStats.NbOpPushedToChilds);
			Alternate = !Alternate;
			RenderLine(Responder, Response, LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Toutes les entrantes"), null, Alternate, App.RepStats.NbOpReceivedFromTA, App.RepStats.NbOpReceivedFromChilds, App.RepStats.NbOpReceivedFromParent);
			Alternate = !Alternate;
			RenderLine(Responder, Response, LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Toutes les sortantes"), null, Alternate, App.RepStats.NbOpPushedToParent, App.RepStats.NbOpPushedToChilds);
			Alternate = !Alternate;
			RenderLine(Responder, Response, LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Reçues du T.A."), null, Alternate, App.RepStats.NbOpReceivedFromTA);
			Alternate = !Alternate;
			RenderLine(Responder, Response, LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Reçues des SR enfants"), null, Alternate, App.RepStats.NbOpReceivedFromChilds);
			Alternate = !Alternate;

			// Parent-related rows are drawn only when this node has a parent, i.e. is not the
			// master.
			if (!App.Config.IsMasterRep)
			{
				RenderLine(Responder, Response, LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Reçues du parent"), null, Alternate, App.RepStats.NbOpReceivedFromParent);
				Alternate = !Alternate;
				RenderLine(Responder, Response, LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Transférées au parent"), null, Alternate, App.RepStats.NbOpPushedToParent);
				Alternate = !Alternate;
			}

			RenderLine(Responder, Response, LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Transférées aux SR enfants"), null, Alternate, App.RepStats.NbOpPushedToChilds);
			Alternate = !Alternate;
			Response.WriteLine("</table><br/>");

			Response.Write("</div>");

			// Second block: when each active replicator last reported, read live from the
			// database.
			Response.Write("<div id='slotslist'>");

			try
			{
				// If no connection can be obtained, the outer catch writes the "database
				// unreachable" notice in place of the table.
				IDbConnection cnx = App.SqlPool.GetConnection(App._GeneralRepDaemonTraitment, 1000);

				// Errors during the query or rendering are swallowed here, and the finally block
				// always returns the connection to the pool through Delock.
				try
				{
					// entête
					Response.Write("<table class='border'>");
					Response.Write("<tr>");
					Response.Write("<th class='enteteTable'>");
					Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Service"));
					Response.Write("</th>");
					Response.Write("<th class='enteteTable'>");
					Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Dernier signalement<br/>de réplication."));
					Response.Write("</th>");
					Response.Write("</tr>");

					// Only replicators with quarantaine = 0 are listed, ordered by report date
					// ascending, so the oldest report comes first.
					SQLDirectReader db = new SQLDirectReader(cnx, "SELECT url, port, map_point_date FROM rep_replicateur WHERE quarantaine = 0 ORDER BY map_point_date ");

					// Handler invoked by Execute with the open reader. It loops over every row,
					// reading columns by index: 0 url, 1 port, 2 report date, each as a string.
					db.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
						{
							while (SqlDataResult.DataReader.Read())
							{
								string SqlDate = SqlDataResult.DataReader.GetString(2);

								Response.Write("<tr>");
								Response.Write("<td class='caseTitre'>");
								Response.Write(SqlDataResult.DataReader.GetString(0));
								Response.Write(":");
								Response.Write(SqlDataResult.DataReader.GetString(1));
								Response.Write("</td>");

								Response.Write("<td class='case'>");

								DateTime OpTime = StringSQL.FromSQLDateTime(SqlDate);

								// A report year before 2010 is shown as "jamais"; otherwise the
								// cell shows the time elapsed since the report, measured against
								// local time.
								if (OpTime.Year < 2010)
								{
									Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "jamais"));
								}
								else
								{
									TimeSpan ts = DateTime.Now - OpTime;
									Response.Write(LoadPack.FormatDuration(ts));
								}
								Response.Write("</td>");
								Response.Write("</tr>");
							}
						};

					// Running the query triggers the handler above, which writes the rows before
					// the table is closed.
					db.Execute(App._GeneralRepDaemonTraitment);

					Response.WriteLine("</table><br/>");
				}
				catch
				{
				}
				finally
				{
					App.SqlPool.Delock(cnx);
				}
			}
			catch
			{
				Response.Write("<p>");
				Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Informations non disponible (base de données injoignable!)"));
				Response.Write("</p>");
			}
			// Closes the replicator block whether the list was written, skipped by an error, or
			// replaced by the unavailable notice.
			Response.Write("</div>");

			// Closes the right cell and the outer layout table opened at the start of the page.
			Response.Write("</td></tr></table>");

		}
	}
}
