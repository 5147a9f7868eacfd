/*
 * Serves the network link statistics page and the two pie-chart images that the page embeds.
 * ProcessEntry dispatches on the "graph" argument: "srepartition" and "erepartition" draw outgoing
 * or incoming bandwidth shares as a 400x256 image, and any other value renders the HTML page. The
 * page's img tags point back at this same plugin with those arguments. The page table lists the
 * main link, then the synchronisation link if present, then each link from GetStatistics, with
 * RenderLine writing one row for each.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

using TemplateObjet;
using TemplateObjet.ProtoDevInterfaces;
using TemplateObjet.ParamsControl;
using TemplateObjet.ParamsControl.Value;
using VReport.Graphs;
using VReport.Graphs.TypeDonnees;
using VReport.Graphs.ObjectGraphique;

using RepCommon;
using RepCommon.Constantes;
using RepCommon.Utilitaires;
using RepCommon.RepConfig;
using RepCommon.ClusterPlayer;


using NetworkLayer.Comm;

using LoadResources;

namespace RepDaemon.EmbeddedWeb.WebPluginSysInfo {
    public class WebPluginSysInfoStatsLinks : WebPlugin {
        /// <summary>
        /// Null or empty input is returned unchanged. Apostrophes become &amp;#39; so that encoded
        /// text cannot close a single-quoted attribute.
        /// </summary>
        private static string HtmlText(string value) {
            if (string.IsNullOrEmpty(value)) {
                return value;
            }
            return System.Net.WebUtility.HtmlEncode(value).Replace("'", "&#39;");
        }
        /// <summary>
        /// An explicit Alt class wins over the alternating flag. Each row has eleven cells: the
        /// name, then five send and five receive cells, matching the two colspan-5 header groups.
        /// </summary>
        void RenderLine(WebResponder Responder, NetworkLayer.Comm.VNWHTTPResponse Response, NetworkLayer.Stats.VNWLinkDuplexStats linkStat, String Alt, bool Alternate) {
            if (Alt != null) {
                Response.Write("<tr class='"+Alt+"'>");
            } else if (Alternate) {
                Response.Write("<tr class='altlink'>");
            } else {
                Response.Write("<tr>");
            }
            Response.Write("<th class='enteteTable'>");
            Response.Write(HtmlText(linkStat.Name));
            Response.Write("</th>");
            Response.Write("<td class='ttr'>");
            // F0 rounds the running totals to whole numbers.
            Response.Write(string.Format("{0:F0}", linkStat.Send.QtyRegular.TotalValue));
            Response.Write("</td>");
            Response.Write("<td class='ttr'>");
            Response.Write(string.Format("{0:F0}", linkStat.Send.QtyCrypt.TotalValue));
            Response.Write("</td>");
            Response.Write("<td class='ttr'>");
            Response.Write(string.Format("{0:F0}", linkStat.Send.QtyZip.TotalValue));
            Response.Write("</td>");
            Response.Write("<td class='ttr'>");
            // The rate is scaled by 8/1000. For example, 12500 per second gives 100.00 kbs, while
            // the pie chart divides by 1024 and shows 97.66 for the same link.
            Response.Write(string.Format("{0:F2} kbs", linkStat.Send.VolumeTransmitted.ValuePerSecond * 8 / 1000));
            Response.Write("</td>");
            Response.Write("<td class='ttr'>");
            // P2 multiplies by 100 and adds a percent sign, so 0.4567 gives 45.67%. The separator
            // and spacing follow the current culture because no culture is passed.
            Response.Write(string.Format("{0:P2}", linkStat.Send.AveragePerformance));
            Response.Write("</td>");
            Response.Write("<td class='ttr'>");
            Response.Write(string.Format("{0:F0}", linkStat.Receive.QtyRegular.TotalValue));
            Response.Write("</td>");
            Response.Write("<td class='ttr'>");
            Response.Write(string.Format("{0:F0}", linkStat.Receive.QtyCrypt.TotalValue));
            Response.Write("</td>");
            Response.Write("<td class='ttr'>");
            Response.Write(string.Format("{0:F0}", linkStat.Receive.QtyZip.TotalValue));
            Response.Write("</td>");
            Response.Write("<td class='ttr'>");
            Response.Write(string.Format("{0:F2} kbs", linkStat.Receive.VolumeTransmitted.ValuePerSecond * 8 / 1000));
            Response.Write("</td>");
            Response.Write("<td class='ttr'>");
            Response.Write(string.Format("{0:P2}", linkStat.Receive.AveragePerformance));
            Response.Write("</td>");
            Response.Write("</tr>");
        }

        /// <summary>
        /// Writes the page: a 2x2 layout of the two pie images and two history graphs, followed by
        /// the link table.
        /// </summary>
        void RenderPage(ProgressTraitment ProcessTraitment, WebResponder Responder, VNWHTTPResponse Response) {
            RepDaemon Daemon = Responder.ParentDaemon;

            PushTitle(Response, LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture, "Statistiques des liens réseaux"));
            PushSubTitle(Response, LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture, "Le module suivant récapitule les informations essentielles sur vos liens réseaux."));
            Response.Write("<table border='0'>");
                Response.Write("<tr>");
                Response.Write("<td>");
                Response.Write("<div class=\"graphs\">");
                // This URL calls the plugin again, and ProcessEntry routes it to
                // RenderGraphRepartition. The 400x256 attributes match the bitmap size passed
                // there.
                Response.Write("<img src=\"./?graph=srepartition\" width=\"400\" height=\"256\" alt='" + LoadPack.Translate("Répartition bande passante.") + "'/>");
                Response.Write("<p>Répartition de la bande passante sortante</p>");
                Response.Write("</div>");
                Response.Write("</td>");
                Response.Write("<td>");
                PushGraph(Response, "bandwidth-lan", LoadPack.Translate("Historique bande passante du réseau local."));
                Response.Write("</td>");
                Response.Write("</tr>");
                Response.Write("<tr>");
                Response.Write("<td>");
                Response.Write("<div class=\"graphs\">");
                Response.Write("<img src=\"./?graph=erepartition\" width=\"400\" height=\"256\" alt='" + LoadPack.Translate("Répartition bande passante.") + "'/>");
                Response.Write("<p>Répartition de la bande passante entrante</p>");
                Response.Write("</div>");
                Response.Write("</td>");
                Response.Write("<td>");
                PushGraph(Response, "bandwidth-wan", LoadPack.Translate("Historique bande passante distant."));
                Response.Write("</td>");
                Response.Write("</tr>");
            Response.Write("</table>");
            Response.Write("<div id='slotslist'>");

            #region Liste html des liens

            Response.Write("<table class='border'>");

            Response.Write("<tr>");
            Response.Write("<th rowspan='2' class='enteteTable'>");
            Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Liaison"));
            Response.Write("</th>");
            // Each direction spans five columns, which must stay equal to the number of cells
            // RenderLine writes per direction.
            Response.Write("<th class='enteteTable' colspan=\"5\">");
            Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Envoyé"));
            Response.Write("</th>");
            Response.Write("<th class='enteteTable' colspan=\"5\">");
            Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Reçu"));
            Response.Write("</th>");
            Response.Write("</tr>");
            Response.Write("<tr>");
            Response.Write("<th class='enteteTable'>");
            Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Msg. Totaux"));
            Response.Write("</th>");
            Response.Write("<th class='enteteTable'>");
            Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Msg. Cryptée"));
            Response.Write("</th>");
            Response.Write("<th class='enteteTable'>");
            Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Msg. Zippés"));
            Response.Write("</th>");
            Response.Write("<th class='enteteTable'>");
            Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Vitesse"));
            Response.Write("</th>");
            Response.Write("<th class='enteteTable'>");
            Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Perf. Zip"));
            Response.Write("</th>");

            Response.Write("<th class='enteteTable'>");
            Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Msg. Totaux"));
            Response.Write("</th>");
            Response.Write("<th class='enteteTable'>");
            Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Msg. Cryptés"));
            Response.Write("</th>");
            Response.Write("<th class='enteteTable'>");
            Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Msg. Zippés"));
            Response.Write("</th>");
            Response.Write("<th class='enteteTable'>");
            Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Vitesse"));
            Response.Write("</th>");
            Response.Write("<th class='enteteTable'>");
            Response.Write(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Perf. Zip"));
            Response.Write("</th>");

            Response.Write("</tr>");

            // The main and synchronisation rows use fixed classes, so they do not take part in the
            // alternation below. The synchronisation row appears only when both the synchronoton
            // and its stats exist.
            RenderLine(Responder, Response, Daemon.MainStats, "mainlink", false);
            if (Daemon.Synchronoton != null) {
                NetworkLayer.Stats.VNWLinkDuplexStats syncLink = Daemon.Synchronoton.Stats;
                if (syncLink != null) {
                    RenderLine(Responder, Response, syncLink, "synclink", false);
                }
            }

            // The flag starts false, so the first listed link gets a plain row and the second gets
            // "altlink".
            bool AlternateLink = false;
            foreach (NetworkLayer.Stats.VNWLinkDuplexStats linkStat in Response.Request.EndPoint.ParentDaemon.GetStatistics()) {
                RenderLine(Responder, Response, linkStat, null, AlternateLink);
                AlternateLink = !AlternateLink;
            }

            Response.Write("</table>");

            #endregion Liste html des liens

            Response.Write("</div>");
        }
    
        /// <summary>
        /// Builds one series with a slice for the synchronisation link, if present, and one for
        /// each link from GetStatistics. The main link has no slice. The series is filled between
        /// BeginStat and EndStat, and the finally block runs EndStat even if filling throws. The
        /// chart is then generated, painted onto a Width by Height bitmap and pushed as the
        /// response.
        /// </summary>
        void RenderGraphRepartition(ProgressTraitment ProcessTraitment, WebResponder Responder, VNWHTTPResponse Response, int Width, int Height, bool Sortie) {
            RepDaemon Daemon = Responder.ParentDaemon;

            VReport.Graphs.TypeDonnees.Stat Stats = new VReport.Graphs.TypeDonnees.Stat();
            Stats.BeginStat();
            try {
                Stats.Clear();

                Serie serie = new Serie(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "Bande passante"), "#0 kbit/s", TypeGraphSerie.Rectangle);

                if (Daemon.Synchronoton != null) {
                    NetworkLayer.Stats.VNWLinkDuplexStats linkStat = Daemon.Synchronoton.Stats;
                    if (linkStat != null) {
                        if (Sortie) {
                            // The rate is scaled by 8/1024, so 12800 per second gives 100 kbit/s.
                            // The cast from double to decimal throws on NaN or infinity.
                            serie.Add(linkStat.Name, (decimal)(double)(linkStat.Send.VolumeTransmitted.ValuePerSecond * 8.0 / 1024.0));
                        } else {
                            serie.Add(linkStat.Name, (decimal)(double)(linkStat.Receive.VolumeTransmitted.ValuePerSecond * 8.0 / 1024.0));
                        }
                    }
                }

                foreach (NetworkLayer.Stats.VNWLinkDuplexStats linkStat in Response.Request.EndPoint.ParentDaemon.GetStatistics()) {
                    if (Sortie) {
                        serie.Add(linkStat.Name, (decimal)(double)(linkStat.Send.VolumeTransmitted.ValuePerSecond * 8.0 / 1024.0));
                    } else {
                        serie.Add(linkStat.Name, (decimal)(double)(linkStat.Receive.VolumeTransmitted.ValuePerSecond * 8.0 / 1024.0));
                    }
                }

                Stats.Add(LoadPack.Translate(Response.Request.EndPoint.SlotCulture, "kbit/s"), serie);
            } finally {
                Stats.EndStat();
            }

            // The same parameter set from a fresh environment is used both to build the chart and
            // to paint it.
            IParamsValues paramGraph = Daemon.CreateEnvironment().UserParams;
            HistoLigne hgraph = new HistoLigne(paramGraph, Stats);
            hgraph.Camembert = true;
            hgraph.Epingle = true;
            hgraph.VisibleEchelle = false;
            hgraph.GenerationGraph();
            Image imgPaint = new Bitmap(Width, Height);
            Graphics gdi = Graphics.FromImage(imgPaint);
            hgraph.OnPaint(paramGraph, new Rectangle(0, 0, imgPaint.Width, imgPaint.Height), gdi);

            Responder.PushImage(Response, imgPaint);
        }

        /// <summary>
        /// Only the two graph names produce an image, always at 400x256. A missing or unknown value
        /// falls through to the full page.
        /// </summary>
        public override void ProcessEntry(ProgressTraitment ProcessTraitment, WebResponder Responder, VNWHTTPResponse Response) {
            string graph = Response.Request.RequestArgs.Get("graph", "");
            switch (graph) {
                case "srepartition":
                    RenderGraphRepartition(ProcessTraitment, Responder, Response, 400, 256, true);
                break;
                case "erepartition":
                    RenderGraphRepartition(ProcessTraitment, Responder, Response, 400, 256, false);
                    break;
                default:
                    RenderPage(ProcessTraitment, Responder, Response);
                    break;
            }
        }
    }
}
