/*
 * Renders a section listing each table in the PostgreSQL public schema with its total size and
 * live row count, largest first. It borrows a connection from the daemon's SQL pool and runs one
 * query whose row callback writes HTML rows straight into the response. The connection goes back
 * to the pool in all cases.
 */
using System.Text;
using NetworkLayer.Comm;
using LoadResources;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;
using Npgsql;
using RepGestionBase.Replication;
using System.Data;

namespace RepDaemon.EmbeddedWeb.WebPluginSysInfo
{
	class WebPluginSysInfoDB : WebPlugin
	{
		public override void ProcessEntry(ProgressTraitment ProcessTraitment, WebResponder Responder, VNWHTTPResponse Response)
		{
			// On récupère le Daemon:
			RepDaemon rep_daemon = (RepDaemon)Response.Request.EndPoint.ParentDaemon;


			PushTitle(Response, LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture, "Informations sur la base de données"));
			PushSubTitle(Response, LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture, "Ci-dessous sont présentées des informations concernant la taille des tables :"));

			Response.WriteLine("<table class='border'><tr>" +
									"<th class='enteteTable'>" + LoadPack.Translate("Table") + "</th>" +
									"<th class='enteteTable'>" + LoadPack.Translate("Taille totale") + "</th>" +
									"<th class='enteteTable'>" + LoadPack.Translate("Nombre d'enregistrements") + "</th>" +
								"</tr>");
			try
			{
				// If no connection can be had, the outer catch prints an unavailability notice,
				// and the table is still closed at the end.
				IDbConnection conn = rep_daemon.SqlPool.GetConnection(rep_daemon._GeneralRepDaemonTraitment, 1000);
				try
				{
					// Query errors are swallowed here so the table can still be closed. The
					// finally below still returns the connection.
					try
					{

						// The LEFT JOIN keeps tables that have no statistics row; for those,
						// n_live_tup is NULL.
						SQLDirectReader sql = new SQLDirectReader(conn, "SELECT tablename, pg_size_pretty(pg_total_relation_size(tablename::varchar)), n_live_tup "
																		+ " FROM pg_tables AS t "
																		+ " LEFT JOIN pg_stat_user_tables AS st ON (t.tablename = st.relname)"
																		+ " WHERE t.schemaname='public'"
																		+ " ORDER BY pg_total_relation_size(tablename::varchar) DESC");
						// Execute calls this callback with the open reader, and each result row
						// becomes one HTML row.
						sql.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
						{
							while (SqlDataResult.DataReader.Read())
							{
								Response.Write("<tr>");
								Response.Write("<td class='caseTitre'>"); Response.Write(SqlDataResult.DataReader.GetString(0)); Response.Write("</td>");
								Response.Write("<td class='case'>"); Response.Write(SqlDataResult.DataReader.GetString(1)); Response.Write("</td>");
								// A NULL count arrives as DBNull, whose ToString is empty, so that
								// cell stays blank.
								Response.Write("<td class='case'>"); Response.Write(SqlDataResult.DataReader.GetValue(2).ToString()); Response.Write("</td>");
								Response.Write("</tr>");
							}
						};
						sql.Execute(rep_daemon._GeneralRepDaemonTraitment);

					}
					catch
					{
					}
				}
				finally
				{
					rep_daemon.SqlPool.Delock(conn);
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
