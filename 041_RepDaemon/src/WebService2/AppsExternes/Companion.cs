/*
 * Streams one XML document for an external app session, covering stores, hourly sales totals and
 * daily targets within a date range. The app's stored options give one store filter, and that
 * filter narrows each of the three queries. When a sync point is given, only rows changed after it
 * are returned. Sales and targets rows come sorted by store and then by day, so nested magasin and
 * jour elements are opened and closed by comparing each row with the one before it. The closing
 * synctag holds the latest modification time seen, so the caller can pass it back as the next sync
 * point.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using EmbeddedHttpServer.Core;
using Filters;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;
using WebServiceCore;
using WebServiceCore.API;

namespace RepDaemon.WebService2.AppsExternes
{
    public class Companion : IPHCAPI
    {
        [PHCAPI("DROIT:Connected", true, true)]
        [PHCAPIMethodDoc("")]
        public static void GetData(
            HttpResponse response, ContexteMetier ctx, WebServiceSession session,

            [PHCAPIParamDoc("Date de début de la plage que l'on souhaite télécharger (incluse)", false)]
            DateTime debut,

            [PHCAPIParamDoc("Date de fin de la plage que l'on souhaite télécharger (incluse)", false)]
            DateTime fin,

            [PHCAPIParamDoc("Tag de synchronisation. Si ce dernier est défini, l'API renvoi uniquement les dernières données qui ont été modifiée depuis ce tag.", false)]
            long? syncPoint = null
        )
        {
            // Only external-app sessions may call this. Any other session gets 403 and no body is
            // written.
            WebServiceSessionApp appSession = session as WebServiceSessionApp;
            if (appSession == null)
            {
                response.ConfigureResponse(System.Net.HttpStatusCode.Forbidden);
                return;
            }

            CompanionConfig config = null;
            // With no stored options, or options that fail to load as a CompanionConfig, a default
            // config is used instead.
            if (appSession.AppInfos.GetAppExterneOptions() != null)
            {
                config = SerializableXml<CompanionConfig>.LoadFromXML(appSession.AppInfos.GetAppExterneOptions());
            }
            if (config == null)
            {
                config = new CompanionConfig();
            }

            FilterComponent filterMagasins = ctx.CreateFilter();

            // This one filter object is reused by all three queries below, so they all apply the
            // same store selection.
            filterMagasins.XMLFilter = config.MagasinXMLFilter;

            string syncDate = null;
            DateTime syncTag;

            // The sync point is in DateTime ticks, the same unit as the synctag written at the
            // end. It is formatted with milliseconds in the invariant culture so it can be
            // compared with t_lastmodif in SQL.
            if (syncPoint != null)
            {
                syncTag = new DateTime(syncPoint.Value);
                syncDate = syncTag.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
            else syncTag = DateTime.MinValue;

            // The content type is given with the body's stream, before the writer starts sending it.
            using (var xw = XmlWriter.Create(response.ConfigureResponseStream("text/xml; charset=utf-8")))
            {
                xw.WriteStartDocument(true);

                xw.WriteStartElement("Companion.Data");

                /* ==================================================================== *
                 *                             MAGASINS                                 *
                 * --------------------------------------------------------------------	*/
                xw.WriteStartElement("magasins");
                // The filter is told which query it applies to before its SQLFilter is read.
                filterMagasins.FilterQuery("FROM magasin AS ma");

                StringBuilder sql = new StringBuilder();
                sql.Append(@"SELECT ma.t_lastmodif, ma.no_magasin, ma.code_magasin, ma.nom, ma.ville, ma.tel1, ma.mail1, mo.symbole
                                                    FROM magasin ma LEFT JOIN monnaies mo ON (mo.no_monnaies = ma.no_monnaies)
                                                    WHERE ma.quarantaine = 0");
                // The comparison is strict, so a row stamped exactly at the sync point is not sent
                // again.
                if (syncDate != null)
                {
                    sql.Append(" AND ma.t_lastmodif > '"); sql.Append(syncDate); sql.Append("'");
                }
                if (filterMagasins.SQLFilter != "")
                {
                    sql.Append(" AND ");
                    sql.Append(filterMagasins.SQLFilter);
                }
                sql.Append(" ORDER BY ma.code_magasin");

                // Each store row becomes one empty magasin element with attributes. Reader indexes
                // follow the SELECT column order, and each row can raise the returned sync tag.
                ctx.SQLReader(sql.ToString(), result => {
                    xw.WriteStartElement("magasin");
                    syncTag = MaxOf(syncTag, result.DataReader.GetDateTime(0));
                    xw.WriteAttributeString("id", result.DataReader.GetString(1));
                    xw.WriteAttributeString("code", result.DataReader.GetString(2));
                    xw.WriteAttributeString("nom", result.DataReader.GetString(3));
                    xw.WriteAttributeString("ville", result.DataReader.GetString(4));
                    xw.WriteAttributeString("tel1", result.DataReader.GetString(5));
                    xw.WriteAttributeString("mail1", result.DataReader.GetString(6));
                    xw.WriteAttributeString("devise", result.DataReader.GetString(7));
                    xw.WriteEndElement();
                });
                xw.WriteEndElement();

                /* ==================================================================== *
                 *                               VENTES                                 *
                 * --------------------------------------------------------------------	*/
                string last_no_magasin = null, last_jour = null;
                xw.WriteStartElement("ventes");

                sql = new StringBuilder();
                // Rows are aggregated per store, sale date and hour. The first column is the
                // latest change among the header, line and detail rows, so an edit to any of them
                // marks the group as changed. cattc sums pvt minus remise, clients counts distinct
                // no_carte values and tickets counts distinct no_ligvte values.
                sql.AppendFormat(@"SELECT
                                        MAX(GREATEST(e.t_lastmodif, l.t_lastmodif, d.t_lastmodif)),
                                        e.no_magasin,
                                        e.date_vte,
                                        extract('hour' from d.heure),
                                        SUM(d.pvt - d.remise),
                                        COUNT(DISTINCT l.no_carte),
                                        COUNT(DISTINCT l.no_ligvte)
                                    FROM detvte AS d 
                                    LEFT JOIN ligvte AS l ON (l.no_ligvte = d.no_ligvte)
                                    LEFT JOIN entvte AS e ON (e.no_entvte = l.no_entvte)
                                    WHERE 
                                        d.quarantaine = 0 AND e.quarantaine = 0 AND e.date_vte BETWEEN '{0}' AND '{1}'",
                                StringSQL.FormatSQLDate(debut),
                                StringSQL.FormatSQLDate(fin)
                );
                filterMagasins.FilterQuery(sql.ToString());

                if (filterMagasins.SQLFilter != "")
                {
                    sql.Append(" AND ");
                    sql.Append(filterMagasins.SQLFilter);
                }
                sql.Append("GROUP BY e.no_magasin, e.date_vte, extract('hour' from d.heure)");
                // Here the sync test goes in HAVING because it applies to the aggregated
                // timestamp, so a whole hour group is sent once any of its rows changed.
                if (syncDate != null)
                {
                    sql.AppendFormat("HAVING MAX(GREATEST(e.t_lastmodif, l.t_lastmodif, d.t_lastmodif)) > '{0}'", syncDate);
                }
                // The ordering by store and then by day is what makes the element grouping in the
                // callback correct.
                sql.Append("ORDER BY e.no_magasin, e.date_vte ASC, extract('hour' from d.heure)");

                ctx.SQLReader(sql.ToString(), result =>
                {
                    syncTag = MaxOf(syncTag, result.DataReader.GetDateTime(0));

                    string no_magasin = result.DataReader.GetString(1);
                    string jour = result.DataReader.GetDateTime(2).Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

                    // A new store closes the previous jour and magasin, which is why there are two
                    // end calls. Clearing last_jour makes the same date open a new jour under the
                    // new store.
                    if (no_magasin == null || last_no_magasin != no_magasin)
                    {
                        if (last_no_magasin != null)
                        {
                            xw.WriteEndElement();
                            xw.WriteEndElement();
                        }
                        last_jour = null;
                        last_no_magasin = no_magasin;
                        xw.WriteStartElement("magasin");
                        xw.WriteAttributeString("id", no_magasin);
                    }
                    // Within the same store, a new day closes only the previous jour.
                    if (jour == null || last_jour != jour)
                    {
                        if (last_jour != null)
                        {
                            xw.WriteEndElement();
                        }
                        last_jour = jour;
                        xw.WriteStartElement("jour");
                        xw.WriteAttributeString("id", jour);
                    }
                    // Each row adds one heure element, whose id is the extracted hour read as a
                    // string.
                    xw.WriteStartElement("heure");
                    xw.WriteAttributeString("id", result.DataReader.GetString(3));
                    xw.WriteStartElement("cattc"); xw.WriteValue(result.DataReader.GetDecimal(4)); xw.WriteEndElement();
                    xw.WriteStartElement("clients"); xw.WriteValue(result.DataReader.GetInt32(5)); xw.WriteEndElement();
                    xw.WriteStartElement("tickets"); xw.WriteValue(result.DataReader.GetInt32(6)); xw.WriteEndElement();
                    xw.WriteEndElement();
                });

                // The reader has ended, so the last store and day are still open and are closed
                // here. With no rows nothing was opened and nothing is closed.
                if (last_no_magasin != null)
                {
                    xw.WriteEndElement();
                    xw.WriteEndElement();
                }
                xw.WriteEndElement();


                /* ==================================================================== *
                 *                            OBJECTIFS                                 *
                 * --------------------------------------------------------------------	*/
                last_no_magasin = null;
                // The trackers are reset so the targets section groups again from scratch.
                last_jour = null;
                xw.WriteStartElement("objectifs");

                sql = new StringBuilder();
                // Each target row carries a forecast amount, ca_prev, for one store and one day.
                sql.AppendFormat(@"SELECT o.t_lastmodif, o.no_magasin, o.date_vte, o.ca_prev
                                     FROM objectif AS o
                                     WHERE o.quarantaine = 0 AND o.date_vte BETWEEN '{0}' AND '{1}'",
                                 StringSQL.FormatSQLDate(debut),
                                 StringSQL.FormatSQLDate(fin)
                );

                if (syncDate != null)
                {
                    // Unlike the sales section, this sync test is on individual rows, since
                    // targets are not aggregated.
                    sql.Append(" AND t_lastmodif > '"); sql.Append(syncDate); sql.Append("'");
                }
                filterMagasins.FilterQuery(sql.ToString());

                if (filterMagasins.SQLFilter != "")
                {
                    sql.Append(" AND ");
                    sql.Append(filterMagasins.SQLFilter);
                }
                sql.Append("ORDER BY o.no_magasin, o.date_vte ASC");

                ctx.SQLReader(sql.ToString(), result =>
                {
                    syncTag = MaxOf(syncTag, result.DataReader.GetDateTime(0));

                    string no_magasin = result.DataReader.GetString(1);
                    string jour = result.DataReader.GetDateTime(2).Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

                    if (no_magasin == null || last_no_magasin != no_magasin)
                    {
                        if (last_no_magasin != null)
                        {
                            xw.WriteEndElement();
                            xw.WriteEndElement();
                        }
                        last_jour = null;
                        last_no_magasin = no_magasin;
                        xw.WriteStartElement("magasin");
                        xw.WriteAttributeString("id", no_magasin);
                    }
                    if (jour == null || last_jour != jour)
                    {
                        if (last_jour != null)
                        {
                            xw.WriteEndElement();
                        }
                        last_jour = jour;
                        xw.WriteStartElement("jour");
                        xw.WriteAttributeString("id", jour);
                    }
                    // Target rows are not aggregated, so two rows for the same store and day give
                    // two objectif elements under one jour.
                    xw.WriteStartElement("objectif"); xw.WriteValue(result.DataReader.GetDecimal(3)); xw.WriteEndElement();
                });

                if (last_no_magasin != null)
                {
                    xw.WriteEndElement();
                    xw.WriteEndElement();
                }
                xw.WriteEndElement();

                // For example, if a sync point is given and no row matches, the same tick value is
                // sent back. Without a sync point and with no rows at all, it is the ticks of
                // DateTime.MinValue, which is 0.
                xw.WriteElementString("synctag", syncTag.Ticks.ToString());
            }
        }

        /// <summary>
        /// On equal dates d1 is returned, though both values are then the same.
        /// </summary>
        private static DateTime MaxOf(DateTime d1, DateTime d2)
        {
            return d1 > d2 ? d1 : d2;
        }
    }
}
