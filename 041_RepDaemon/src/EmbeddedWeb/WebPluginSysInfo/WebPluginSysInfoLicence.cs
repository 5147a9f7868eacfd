/*
 * Renders two tables for the daemon's licence. The first gives token usage per client kind. Each
 * row pairs the licensed count read from the licence with the counts of DISPO and USED tokens from
 * the daemon's token collection. The second walks the licence's options, skipping TYPE_LIMIT, and
 * shows each value or "not subscribed".
 */
using System.Collections.Generic;

using NetworkLayer.Comm;
using LoadResources;
using TemplateObjet;

using IOLicence;
using RepGestionBase;
using RepInterface;

using logger;
using RepGestionSQL;
using RepGestionBase.RepFilters;
using RepGestionBase.Replication;

namespace RepDaemon.EmbeddedWeb.WebPluginSysInfo
{
	public class WebPluginSysInfoLicence : WebPlugin
	{
		public override void ProcessEntry(ProgressTraitment ProcessTraitment, WebResponder Responder, VNWHTTPResponse Response)
		{
			// On récupère le Daemon:
			RepDaemon rep_daemon = (RepDaemon)Response.Request.EndPoint.ParentDaemon;


			PushTitle(Response, LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture, "Disponibilité"));
			PushSubTitle(Response, LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture, "La section suivante présente l'utilisation actuelle de la licence du service : "));

			TokensCollection Tc = rep_daemon.LTokens;
			// Despite the names, QttUsed counts DISPO tokens and fills the "Dispo." column, while
			// QttDispo counts USED tokens and fills the "Utilisés" column.
			Dictionary<TokenKind, int> QttUsed = Tc.NbTokens(TokenState.DISPO);
			Dictionary<TokenKind, int> QttDispo = Tc.NbTokens(TokenState.USED);

			// Columns, in order: token kind, licensed count, available tokens, used tokens.
			Response.WriteLine("<table class='border'><tr>" +
									"<th class='enteteTable'>" + LoadPack.Translate("Jeton") + "</th>");
			Response.WriteLine("<th class='enteteTable'>" + LoadPack.Translate("Licence") + "</th>");
			Response.WriteLine("<th class='enteteTable'>" + LoadPack.Translate("Dispo.") + "</th>");
			Response.WriteLine("<th class='enteteTable'>" + LoadPack.Translate("Utilisés") + "</th>" +
								"</tr>");

			// Ligne "central"
			Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate("Central") + "</td><td class='case'>1</td>");
			// The central row's licensed count is the literal 1 and is not read from the licence.
			// Each indexer expects NbTokens to hold an entry for that kind; a missing kind raises
			// KeyNotFoundException, and nothing in this method catches it.
			Response.WriteLine("<td class='case'>" + QttUsed[TokenKind.CENTRALE] + "</td><td class='case'>" + QttDispo[TokenKind.CENTRALE] + "</td></tr>");
			// Ligne Consoles

			Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate("Consoles") + "</td><td class='case'>"
											+ rep_daemon.Licence.GetValueInt32(IOLicenceOptions.NB_CONSOLES, 0) + "</td>");
			// The consoles row and the rows after it follow the same pattern: licensed count from
			// GetValueInt32 with 0 as second argument, then the DISPO and USED counts for the
			// matching TokenKind.
			Response.WriteLine("<td class='case'>" + QttUsed[TokenKind.CONSOLE] + "</td><td class='case'>" + QttDispo[TokenKind.CONSOLE] + "</td></tr>");

			Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate("Consoles Négoce") + "</td><td class='case'>"
											+ rep_daemon.Licence.GetValueInt32(IOLicenceOptions.NB_CONSOLES_NEGOCE, 0) + "</td>");
			Response.WriteLine("<td class='case'>" + QttUsed[TokenKind.CONSOLE_NEGOCE] + "</td><td class='case'>" + QttDispo[TokenKind.CONSOLE_NEGOCE] + "</td></tr>");

			// Ligne Postes de Gestion:
			Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate("Postes de gestion") + "</td><td class='case'>"
											+ rep_daemon.Licence.GetValueInt32(IOLicenceOptions.NB_PG, 0) + "</td>");
			Response.WriteLine("<td class='case'>" + QttUsed[TokenKind.PG] + "</td><td class='case'>" + QttDispo[TokenKind.PG] + "</td></tr>");

			// Ligne ShowRooms:
			Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate("Showrooms") + "</td><td class='case'>"
											+ rep_daemon.Licence.GetValueInt32(IOLicenceOptions.NB_SHOWROOMS, 0) + "</td>");
			Response.WriteLine("<td class='case'>" + QttUsed[TokenKind.SHOWROOM] + "</td><td class='case'>" + QttDispo[TokenKind.SHOWROOM] + "</td></tr>");

			// Ligne Caisses:
			Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate("Caisses") + "</td><td class='case'>"
											+ rep_daemon.Licence.GetValueInt32(IOLicenceOptions.NB_CAISSES, 0) + "</td>");
			Response.WriteLine("<td class='case'>" + QttUsed[TokenKind.CAISSE] + "</td><td class='case'>" + QttDispo[TokenKind.CAISSE] + "</td></tr>");

			// Ligne Consultations:
			Response.WriteLine("<tr><td class='caseTitre'>" + LoadPack.Translate("Consultations") + "</td><td class='case'>"
											+ rep_daemon.Licence.GetValueInt32(IOLicenceOptions.NB_CONSULTATIONS, 0) + "</td>");
			Response.WriteLine("<td class='case'>" + QttUsed[TokenKind.CONSULTATION] + "</td><td class='case'>" + QttDispo[TokenKind.CONSULTATION] + "</td></tr>");


			// Ends the usage table before the second section's title is pushed.
			Response.WriteLine("</table><br/>");


			PushTitle(Response, LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture, "Caractéristiques de la licence"));
			PushSubTitle(Response, LoadPack.StringLangFormat(Response.Request.EndPoint.SlotCulture, "La section suivante présente les caractéristiques de la licence : "));


			Response.WriteLine("<table class='border'><tr>" +
									"<th class='enteteTable' colspan='2'>" + LoadPack.Translate("Options") + "</th>" +
								"</tr>");

			IOLicence.IOLicence l = rep_daemon.Licence;
			// Only this options table checks for a missing licence; with a null licence it keeps
			// just its header row.
			if (l != null)
			{
				// Enumerating the licence yields its option identifiers, and each row label is the
				// description attached to that enum member.
				foreach (IOLicenceOptions ilo in l)
				{
					if (ilo != IOLicenceOptions.TYPE_LIMIT)
					{
						string option = l.GetOption(ilo);
						// A value that is null, empty or "0" is shown as not subscribed, so a
						// limit of zero reads the same as an absent option. Any other value is
						// printed as is.
						if ((option != null) && (option != "0") && (option != ""))
							Response.WriteLine("<tr><td class='caseTitre'>" + TemplateObjet.EnumDescription.ReturnDescription(ilo) + "</td><td class='case'>" +
															option + "</td></tr>");
						else
							Response.WriteLine("<tr><td class='caseTitre'>" + TemplateObjet.EnumDescription.ReturnDescription(ilo) + "</td><td class='case'>" +
															LoadPack.Translate("Non souscrite") + "</td></tr>");
					}
				}
			}

			// Closed in every case so the markup stays balanced even when no option rows were
			// written.
			Response.WriteLine("</table><br/>");
		}
	}
}
