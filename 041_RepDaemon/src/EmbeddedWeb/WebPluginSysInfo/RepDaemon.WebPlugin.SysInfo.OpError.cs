/*
 * Renders the error-operations page in two columns. The left column lists up to 2000 operations
 * flagged in error, newest first, and each entry links to ?selected=<op id>. The right panel shows
 * the details of the selected operation. Both queries go through SQLDirectReader on the pool and
 * write HTML inside their data callbacks during Execute. The detail query checks the error bit
 * again, so a selected id that is no longer in error shows an empty panel.
 */
using System;
using RepDaemon.EmbeddedWeb;
using System.Data;
using RepGestionSQL;
using LoadResources;
using RepGestionBase.Replication.Utilities;
using System.Net;
using TemplateObjet;
using System.Xml;
using System.Text;
using RepCommon.Constantes;
using RepCommon.Main;
using NetworkLayer.Comm;

namespace RepDaemon.EmbeddedWeb.WebPluginSysInfo
{
	public class WebPluginSysInfoOpError : WebPlugin
	{
		public override void ProcessEntry(ProgressTraitment ProcessTraitment, WebResponder Responder, VNWHTTPResponse Response)
		{
			RepDaemon Pserveur = (RepDaemon)Response.Request.EndPoint.ParentDaemon;
			PushTitle(Response, LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture, "Liste des opérations en erreur"));
			PushSubTitle(Response, LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture, "Cet accès vous permet de consulter les opérations en erreur présentes dans la base de données du système"));
			ulong s_opid = 0;
			// A missing or non-numeric argument leaves s_opid at 0. That means no selection, since
			// the detail query only runs for a nonzero id.
			ulong.TryParse(Response.Request.RequestArgs.Get("selected", ""), out s_opid);
			//Liste
			Response.Write("<table border='0' width='100%'><tr><td align='left' valign='top' nowrap style='border-right: 1px solid black; padding-right: 0.5em;' >");
			int nb = 0;
			// flag&1 > 0 keeps rows whose lowest flag bit is set. The detail view tests the same
			// bit.
			new SQLDirectReader(Pserveur.SqlPool, "SELECT op_id, priority FROM operations WHERE flag&1 > 0 ORDER BY date_insert DESC LIMIT 2000")
				.OnData((SQLDirectReader reader, SQLReaderResult result) => {
					while(result.DataReader.Read())
					{
						// Counted inside the callback and read after Execute to decide whether to
						// show the empty message.
						nb++;
						// op_id is read as a signed 64-bit value and reinterpreted bit for bit as
						// unsigned, so -1 becomes 18446744073709551615. The detail query casts it
						// back the same way.
						var opid = unchecked((ulong)result.DataReader.GetInt64(0));
						var priority = result.DataReader.GetInt32(1);
						// The selected operation is shown in bold without a link, and every other
						// one links with selected set to its id.
						if(opid != s_opid)
							Response.Write("<a href='?&selected="+Convert.ToString(opid)+"' >");
						else
							Response.Write("<strong>");
						Response.Write(TemplateObjet.EnumDescription.ReturnDescription((RepCommon.Constantes.RepPriorities)priority).Substring(0,2).ToUpper());
						Response.Write("&nbsp;");
						Response.Write(RepGestionBase.Replication.Utilities.OpIdUtils.Format(opid));
						if(opid != s_opid)
							Response.Write("</a>");
						else
							Response.Write("</strong>");
						Response.Write("<br/>");
					}
				})
				.Execute(ProcessTraitment);
			// When the list is empty, the right-hand cell is never opened and the shared closing
			// tags end the table.
			if(nb == 0)
				Response.Write("<strong>Le système ne comporte aucune opération en erreur.</strong>");
			else
			{
				Response.Write("</td><td width='100%' align='left' valign='top' style='padding-left: 0.5em;'>");
				Response.WriteLine("<div id='slotslist'>");
				if(s_opid != 0)
				{
					new SQLDirectReader(Pserveur.SqlPool,
						string.Format("SELECT op_id, priority, date_insert, instruction, erreur, oa, typeop, (SELECT ARRAY_ACCUM(magasin.code_magasin || ' : ' || magasin.ville) FROM magasin WHERE ARRAY[no_magasin] <@ no_magasins), flag FROM operations WHERE op_id = '{0}'", unchecked((long)s_opid)))
						.OnData((SQLDirectReader reader, SQLReaderResult result) => {
							while(result.DataReader.Read())
							{
								var flag = result.DataReader.GetInt32(8);
								// Same error bit as the list. A selected operation without it
								// writes nothing.
								if ((flag & 1) > 0)
								{
									var opid = unchecked((ulong)result.DataReader.GetInt64(0));
									var priority = result.DataReader.GetInt32(1);
									//Tete
									Response.Write("<strong>Opération n° </strong>");
									Response.Write(TemplateObjet.EnumDescription.ReturnDescription((RepCommon.Constantes.RepPriorities)priority).Substring(0,2).ToUpper());
									Response.Write(RepGestionBase.Replication.Utilities.OpIdUtils.Format(opid));
									Response.Write("<br/>");
									Response.Write("<strong>Reçue le </strong>");
										Response.Write(result.DataReader.GetDateTime(2).ToLongDateString());
										Response.Write(" à ");
										Response.Write(result.DataReader.GetDateTime(2).ToLongTimeString());
									Response.Write("<br/>");
									Response.Write("<strong>n° OA local : </strong>");Response.Write(WebUtility.HtmlEncode(result.DataReader.GetString(5)));Response.Write("<br/>");
									Response.Write("<strong>Opération de type</strong> : ");Response.Write(TemplateObjet.EnumDescription.ReturnDescription((RepCommon.Constantes.JobTypes)result.DataReader.GetInt32(6)));Response.Write("<br/>");
									Response.Write("<strong>Magasins concernés : </strong>");
									// A NULL or empty store array prints "tous" instead of a list.
									if(result.DataReader.IsDBNull(7) || result.DataReader.GetValue(7) == null || ((object[])result.DataReader.GetValue(7)).Length == 0)
										Response.Write("tous");
									else
									{
										Response.Write("<ul>");
										foreach(object magasin in ((object[])result.DataReader.GetValue(7)))
											Response.Write("<li>" + WebUtility.HtmlEncode(magasin.ToString()) + "</li>");
										Response.Write("</ul>");
									}
									
									//Erreur
									var err = result.DataReader.IsDBNull(4) ? null : result.DataReader.GetString(4);
									Response.Write("<h3>Erreur</h3>");
									if(err == null || err == "")
										Response.Write("<p>Erreur non disponible</p>");
									else
									{
										// On remplace les erreurs
										string error = "<ul><li><strong>" + WebUtility.HtmlEncode(err) + "</li></ul>";
										// The encoded error text is turned into nested lists. "@@"
										// closes the bold title and opens a small detail list,
										// "||" starts a new top-level item, and empty items are
										// removed. Example: "A@@x||B" gives A with detail x,
										// followed by B.
										Response.Write(error.Replace("@@", "</strong><small><ul><li>").Replace("||", "</li></ul></small></li><li><strong>").Replace(" à ", "</li><li>à ").Replace("<li></li>", "").Replace("<li><strong></li>",""));
									}
									//Contenu
									var data = result.DataReader.GetString(3);
									Response.Write("<h3>Contenu</h3>");
									if(data == null || data == "")
										Response.Write("<p>Le contenu de l'opération n'est pas disponible</p>");
									else
									{
										Response.Write(WebUtility.HtmlEncode(data));
									}
									//Contenu analysé	
									Response.Write("<h3>Contenu mis en forme</h3>");
									try
									{
										if(data == null || data == "")
											Response.Write("<p>Le contenu de l'opération n'est pas disponible</p>");
										else
										{
											// The content is parsed as XML and written back out
											// with tab indentation. A parse failure goes to the
											// catch, which prints a message and leaves the raw
											// block above unchanged.
											XmlDocument xDoc = new XmlDocument();
											xDoc.LoadXml(data);
											StringBuilder strb = new StringBuilder();
											var xmlwSettings = new XmlWriterSettings { Indent = true, IndentChars = "\t" };
											using(XmlWriter xwriter = XmlWriter.Create(strb, xmlwSettings))
												xDoc.Save(xwriter);
											// Encoding happens before the replacements, so the
											// inserted <br/> and &nbsp; stay as markup. Each tab
											// becomes four non-breaking spaces.
											Response.Write(WebUtility.HtmlEncode(strb.ToString())
												.Replace("\r\n", "<br/>").Replace("\t", "&nbsp;&nbsp;&nbsp;&nbsp;"));
										}
									} catch {
										Response.Write("<p>Impossible de mettre en forme le contenu</p>");
									}
								}
							}
						})
						.Execute(ProcessTraitment);
				}
				Response.WriteLine("</div>");
			}
			Response.Write("</td></tr></table>");
		}
	}
}
