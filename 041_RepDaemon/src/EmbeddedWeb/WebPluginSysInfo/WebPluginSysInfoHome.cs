/*
 * Renders the system information page of the embedded web interface. After a title and subtitle,
 * it builds one two-column HTML table in a StringBuilder, split by header rows into owner,
 * environment, web interface and operating mode sections. It writes the whole table to the
 * response in one call. Each data row goes through _PushTable. Values come from the daemon reached
 * through the request's endpoint, its licence, the runtime and the current process. Labels are
 * localised by LoadPack, some with the slot's culture and some with the default Translate
 * overload.
 */
using System;
using System.Text;
using System.Reflection;
using System.Globalization;
using logger;
using LoadResources;
using NetworkLayer.Comm;
using EmbeddedHttpServer;
using RepClient.Utilitaires;
using RepClients.Utilitaires;
using IOLicence;

namespace RepDaemon.EmbeddedWeb.WebPluginSysInfo
{
	/// <summary>
	/// Page body for the home entry; WebResponder.Process writes the page head before calling
	/// ProcessEntry and the foot afterwards, so this class only emits the content area.
	/// </summary>
	public class WebPluginSysInfoHome : WebPlugin
	{
		/// <summary>
		/// Writes a label/value pair straight to the response as a paragraph with the value in
		/// bold; both strings are inserted as raw HTML.
		/// </summary>
		private void LabeledInfo(VNWHTTPResponse Response, string Label, string Info)
		{
			Response.Write("<p class=\"label\">");
			Response.Write(Label);
			Response.Write("&nbsp;: ");
			Response.Write("<strong>");
			Response.Write(Info);
			Response.Write("</strong></p>");
		}

		/// <summary>
		/// Appends one table row with a title cell and a value cell; both strings go in verbatim,
		/// so markup in them is rendered, and a null value just leaves the cell empty.
		/// </summary>
		private void _PushTable(System.Text.StringBuilder Builder, string Title, string Value)
		{
			Builder.Append("<tr><td class='caseTitre'>");
			Builder.Append(Title);
			Builder.Append("</td><td class='case'>");
			Builder.Append(Value);
			Builder.AppendLine("</td></tr>");
		}

		public override void ProcessEntry(TemplateObjet.ProgressTraitment ProcessTraitment, WebResponder Responder, VNWHTTPResponse Response)
		{
			// The endpoint's daemon is cast to RepDaemon; any other daemon type throws
			// InvalidCastException here, before any of this page is written.
			RepDaemon Daemon = (RepDaemon) Response.Request.EndPoint.ParentDaemon;
			// Culture of the client slot, passed to StringLangFormat and Translate so labels
			// follow the client's language.
			CultureInfo slotCulture = Response.Request.EndPoint.SlotCulture;

			this.PushTitle(Response, LoadPack.StringLangFormat(slotCulture, "Informations générales sur le système"));
			this.PushSubTitle(Response, LoadPack.StringLangFormat(slotCulture, "Ci-dessous vous est présenté le détail des informations du système qui éxécute le service de réplication."));

			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.AppendLine("<div class='centre'>");
			builder.Append("<table class='border'><tr><th class='enteteTable' colspan='2'>");
			builder.Append(LoadPack.Translate("Propriétaire"));
			builder.Append("</th></tr>");

			// Without a licence both owner rows show a translated "n/a" instead of the serial
			// number and licensee name.
			if (Responder.ParentDaemon.Licence != null)
			{
				_PushTable(builder, LoadPack.Translate("Numéro de série"), Daemon.Licence.LicenceID);
				_PushTable(builder, LoadPack.Translate("Licence accordée à "), Daemon.Licence.Name);
			}
			else
			{
				_PushTable(builder, LoadPack.Translate("Numéro de série"), LoadPack.Translate("n/a"));
				_PushTable(builder, LoadPack.Translate("Licence accordée à "), LoadPack.Translate("n/a"));
			}

			builder.Append("<tr><th class='enteteTable' colspan='2'>");
			builder.Append(LoadPack.Translate("Environnement"));
			builder.AppendLine("</th></tr>");
			// Date and time are shown in UTC but formatted with the current thread culture's long
			// date and long time patterns.
			_PushTable(builder, LoadPack.Translate("Date système (GMT)"), DateTime.Now.ToUniversalTime().ToLongDateString());
			_PushTable(builder, LoadPack.Translate("Heure système (GMT)"), DateTime.Now.ToUniversalTime().ToLongTimeString());
			_PushTable(builder, LoadPack.Translate("Version"), LoadPack.ProductVersion.ToString());
			_PushTable(builder, LoadPack.Translate("Système d'exploitation"), Environment.OSVersion.VersionString);
			// Détermine le nom de l'exécutant
			string VMName="Microsoft .NET";
			// The name stays "Microsoft .NET" unless the core library contains Mono.Runtime; then
			// the non-public static parameterless GetDisplayName is found by reflection and its
			// result is appended to "Mono ".
			Type RuntimeType=typeof(object).Assembly.GetType("Mono.Runtime");
			if(RuntimeType!=null)
			{
				MethodInfo RuntimeInfoMethod=RuntimeType.GetMethod("GetDisplayName", BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.ExactBinding, null, Type.EmptyTypes, null);
				if(RuntimeInfoMethod!=null)
				{
					VMName = "Mono " + ((string)RuntimeInfoMethod.Invoke(null, null));
				}
			}
			_PushTable(builder, LoadPack.Translate("Machine virtuelle"), VMName);
			_PushTable(builder, LoadPack.Translate("Framework .NET"), Environment.Version.ToString());
			StringBuilder Languages=new StringBuilder();
			// Builds a comma-separated list of the two-letter codes of LoadPack's neutral
			// cultures, e.g. French and English give "fr, en"; the separator goes before every
			// entry but the first.
			foreach(CultureInfo ct in LoadResources.LoadPack.NeutralCultures)
			{
				if(Languages.Length>0)
					Languages.Append(", ");
				Languages.Append(ct.TwoLetterISOLanguageName);
			}
			_PushTable(builder, LoadPack.StringLangFormat(slotCulture, "Langues prises en charge"), Languages.ToString());
			_PushTable(builder, LoadPack.StringLangFormat(slotCulture, "Culture du système"), LoadPack.CurrentCulture.DisplayName + " (" + LoadPack.CurrentCulture.TwoLetterISOLanguageName + ")");
			_PushTable(builder, LoadPack.StringLangFormat(slotCulture, "Nombre de processeurs"), Environment.ProcessorCount.ToString());
			// WorkingSet is the process's physical memory; GetTotalMemory(true) forces a full
			// collection before measuring, so every view of this page triggers a GC.
			_PushTable(builder, LoadPack.StringLangFormat(slotCulture, "Mémoire occupée"), LoadPack.FormatSize(slotCulture, false, Environment.WorkingSet));
			_PushTable(builder, LoadPack.StringLangFormat(slotCulture, "Mémoire GC"), LoadPack.FormatSize(slotCulture, false, GC.GetTotalMemory(true)));
			_PushTable(builder, LoadPack.StringLangFormat(slotCulture, "Processus ID"), System.Diagnostics.Process.GetCurrentProcess().Id.ToString());

			builder.Append("<tr><th class='enteteTable' colspan='2'>");
			builder.Append(LoadPack.Translate("Interface WEB"));
			builder.AppendLine("</th></tr>");
			// A non-null web service means the interface is running and its bind addresses are
			// listed. Otherwise the status says why: licence option absent, option present but no
			// config file set, or a config file set and the service still not started.
			web_ui.WebServiceUI WebService=Daemon.GetWebService();
			if(WebService!=null)
			{
				_PushTable(builder, LoadPack.StringLangFormat(slotCulture, "Interface WEB"), LoadPack.Translate(slotCulture, "Démarré"));
				_PushTable(builder, LoadPack.StringLangFormat(slotCulture, "Adresses d'écoutes"), WebService.Configuration.BindAddressesList);
			}
			else
			{
				string EWS_Status;
				if (Daemon.Licence.HaveOption(IOLicenceOptions.EmbeddedWebServices))
				{
					string CfgFile=Daemon.Config.EmbeddedWebServiceConfigFile;
					if(CfgFile != null && CfgFile != "")
						EWS_Status=LoadPack.Translate(slotCulture, "Non démarré (pb config ?)");
					else
						EWS_Status=LoadPack.Translate(slotCulture, "Non configuré");
				}
				else
					EWS_Status=LoadPack.Translate(slotCulture, "Option désactivée");
				_PushTable(builder, LoadPack.StringLangFormat(slotCulture, "Interface WEB"), EWS_Status);
			}
			builder.Append("<tr><th class='enteteTable' colspan='2'>");
			builder.Append(LoadPack.Translate("Mode de fonctionnement"));
			builder.AppendLine("</th></tr>");
			if (Daemon.IsIsolated)
				_PushTable(builder, LoadPack.StringLangFormat(slotCulture, "Mode isolation"), LoadPack.StringLangFormat(slotCulture, "Isolé"));
			else
				_PushTable(builder, LoadPack.StringLangFormat(slotCulture, "Mode isolation"), LoadPack.StringLangFormat(slotCulture, "Normal"));
			string ExecutableAs;
			// "Console" or "Service" comes from RepDaemon's static execution method; the POSIX
			// suffix is appended when the daemon handles POSIX signals.
			if(RepDaemon._ExecutingMethod==UpdateParams.ExecutingMethod.ConsoleApplication)
				ExecutableAs = LoadPack.StringLangFormat(slotCulture, "Console");
			else
				ExecutableAs = LoadPack.StringLangFormat(slotCulture, "Service");
			if(Responder.ParentDaemon.HandlePosixSignals)
				ExecutableAs += " "+LoadPack.StringLangFormat(slotCulture, " (avec gestion POSIX)");
			_PushTable(builder, LoadPack.StringLangFormat(slotCulture, "Type de démarrage"), ExecutableAs);
			if(Daemon.PreviouslyCleanlyClosed)
				_PushTable(builder, LoadPack.StringLangFormat(slotCulture, "Etat de démarrage"), LoadPack.StringLangFormat(slotCulture, "Propre"));
			else
				_PushTable(builder, LoadPack.StringLangFormat(slotCulture, "Etat de démarrage"), LoadPack.StringLangFormat(slotCulture, "Redémarrage après crash ou freeze"));
			// Reads TA connections / replication connections : busy slots / maximum slots, e.g. 2,
			// 5, 7 and 20 give "2 / 5 : 7 / 20".
			string Count = String.Format("{0} / {1} : {2} / {3}",
			                             Daemon.NbConnexionsTA, Daemon.NbConnexionsREP, Daemon.NbBusySlots, Daemon.NbSlotsMaximum);
			_PushTable(builder, LoadPack.StringLangFormat(slotCulture, "# TA/Rép. : Slots/Max."), Count);

			builder.AppendLine("</table></div>");
			// The table is written only once it is complete, so if reading any value throws, none
			// of its rows reach the response.
			Response.WriteLine(builder.ToString());
		}
	}
}
