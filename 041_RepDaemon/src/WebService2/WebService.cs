/*
 * Runs the daemon's embedded HTTP server: it registers static and embedded resources, web apps, a
 * download route and the REST and legacy APIs, and it decides who may log in. The constructor
 * wires everything in order, and both API managers get the same dependency resolvers. Those
 * resolvers hand each API call a database context or the current session. Logins go through the
 * authorization override and RequestAuthorizationAsync, which branch to an interface-dialog
 * unlock, a refused service login or a remotely signed maintenance access. Successful logins
 * replace the caller's session through the daemon's shared session manager, and every outcome is
 * reported to the server's Guard.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using EmbeddedHttpServer;
using EmbeddedHttpServer.Constants;
using EmbeddedHttpServer.Core;
using EmbeddedHttpServer.Exceptions;
using EmbeddedHttpServer.Utils;

using ICSharpCode.SharpZipLib.Zip;

using IOLicence;

using LoadResources;

using logger;

using NetworkLayer.Comm;

using norroZo;
using norroZo.Core;
using norroZo.Right;

using RepDaemon.Manager;

using RepGestionBase;

using RepGestionSQL;

using RepMetier;

using RepDaemon.WebService2.ID;

using TemplateObjet;
using TemplateObjet.API;

using WebServiceCore;
using WebServiceCore.API;
using WebServiceCore.RestApi;

using static EmbeddedHttpServer.Core.HttpResourceFromCallback;
using static EmbeddedHttpServer.HttpServer;
using static WebServiceCore.API.APIManager;

namespace RepDaemon.WebService2
{
	/// <summary>
	/// Adds certificate and DNS-01 hooks on top of HttpServer; these talk to the manager link for
	/// DNS updates.
	/// </summary>
	public class WebService : HttpServer
	{
		#region Configure

		private const bool ConnectDebugMode = false;

		public readonly RepDaemon ParentDaemon;
		public readonly LegacyAPIManager API;
		internal readonly WebServiceRestApiManager RestAPI;
		/// <summary>
		/// Called once for the REST manager and once for the legacy manager, so both resolve the
		/// same parameter types in the same way.
		/// </summary>
		private void SetInjectionResolvers(APIManager api)
		{
			api.SetInjectionResolver<RepDaemon>((args) => { return ParentDaemon; }, true);
			api.SetInjectionResolver(
				(args) =>
				{
					// Refuses with 503 before any context is built, so API code never receives a
					// context while the daemon is starting or the database is unreachable.
					if (!ParentDaemon.IsReady)
						throw new HttpErrorException(HttpStatusCode.ServiceUnavailable,
							"Service en cours d'initialisation ou base de données injoignable !", true);

					// The profile number is null when the session is not a WebServiceSession, so
					// anonymous calls still get a context.
					ContexteReplicateur ctx = ParentDaemon.CreateContext(args.Traitment, (args.HttpResponse.Request.Session as WebServiceSession)?.NoProfil);
					// The request owns the context and disposes it when the call ends; the API
					// method must not keep it.
					args.DisposeAfterUse(ctx);
					return ctx;
				}
				, true);

			api.SetAsyncInjectionResolver(
				async (args) =>
				{
					if (!ParentDaemon.IsReady)
						throw new HttpErrorException(HttpStatusCode.ServiceUnavailable,
							"Service en cours d'initialisation ou base de données injoignable !", true);

					ContexteReplicateur ctx = await ParentDaemon.CreateContextAsync(args.Traitment, (args.HttpResponse.Request.Session as WebServiceSession)?.NoProfil);
					// Opening the connection here means the awaited API method starts with a
					// connection that is already open.
					await ctx.GetDbConnectionAsync(); // on fait le get ici dans le thread de synchro
					args.DisposeAfterUse(ctx);
					return ctx;
				}
				, true);

			api.SetInjectionResolver<ProgressTraitment>((args) => { return args.Traitment; }, false);
			api.SetInjectionResolver<WebService>((args) => { return this; }, true);
			// The session resolvers use "as", so a parameter whose session type does not match the
			// request's session receives null instead of an error.
			api.SetInjectionResolver<WebServiceSession>((args) => { return args.HttpResponse.Request.Session as WebServiceSession; }, false);
			api.SetInjectionResolver<WebServiceSessionApi>((args) => { return args.HttpResponse.Request.Session as WebServiceSessionApi; }, false);
			api.SetInjectionResolver<WebServiceSessionProfil>((args) => { return args.HttpResponse.Request.Session as WebServiceSessionProfil; }, false);
			api.SetInjectionResolver<WebServiceSessionService>((args) => { return args.HttpResponse.Request.Session as WebServiceSessionService; }, false);
		}

		public readonly List<WebApp> WebApps = new List<WebApp>();
		/// <summary>
		/// The server's background work is registered under the daemon as a treatment that users
		/// cannot cancel.
		/// </summary>
		public WebService(RepDaemon parentDaemon) : base("webService", parentDaemon.CreateTraitment(StringAddons.ToLString("Serveur HTTP"), "httpd").NoUserCancel())
		{
			ParentDaemon = parentDaemon;

			// Ressources webApp
			AddResource(new HttpResourceFromManifest("/favicon.ico", "RepDaemon.WebService2.favicon.ico"));

			AddResource(new HttpResourceFromManifest("/radialIndicator.min.js", "RepDaemon.WebService2.WebApp.radialIndicator.min.js"));
			AddResource(new HttpResourceFromManifest("/stop.png", "RepDaemon.WebService2.WebApp.stop.png"));


			// Web apps are loaded first, so an invalid Api product in the app store makes the
			// constructor throw before any API is published.
			ReloadWebApps();

			// Each download URL carries the privilege number, a guid and the file name after the
			// "/downloads/" prefix.
			AddResource(new HttpResourceFromCallback("/downloads/**", (HttpResponse response) =>
			{
				// resource downloads/{noPrivilege}/{guid}/filename
				string[] tok = Uri.UnescapeDataString(response.Request.URI.AbsolutePath).Split(new char[] { '/' }, 3);
				// Split with a limit of 3 keeps the rest of the path whole:
				// "/downloads/5/abc/f.txt" gives "", "downloads" and "5/abc/f.txt", and tok[2]
				// goes to the file API.
				CoreAPI.Files.Download(ParentDaemon, ParentDaemon.CreateTraitment(LString.From("Téléchargement fichier")), response, tok[2]);
			}));
			
			var api = new WebServiceRestApiManager(this, ParentDaemon);
			// The API classes are detected and the resolvers are set before the documentation is
			// published.
			api.AutodetectAPI("/api");
			SetInjectionResolvers(api);
			api.PublishDoc("/api", true);
			RestAPI = api;

			API = new LegacyAPIManager(this, ParentDaemon);
			
			InterfaceDialog.Attach(this);
			ID.InterfaceJournaux.Attach(this);

			SetSessionManager(ParentDaemon._SessionsManager);
			// Hands a raw connection that needs compatibility mode to a VNWSlot, which then drives
			// the TCP client and its already-read buffer itself.
			CompatibilityRequired += (args) =>
			{
				new VNWSlot(ParentDaemon, args.TcpLnk.Client, args.NetStream, args.BufferRead).Start();
			};

			// The folder is created when missing, so AddResourcesFromDisk always has a directory
			// to serve from.
			string zonePathAddResource = parentDaemon.Config.ZonePath + Path.DirectorySeparatorChar + "addresource" + Path.DirectorySeparatorChar + "ui";
			var dirZonePathAddResource = new DirectoryInfo(zonePathAddResource);
			if (!dirZonePathAddResource.Exists)
				dirZonePathAddResource.Create();

			// UI resources are served under "/resource/ui/" from the zip embedded in the calling
			// assembly and from files on disk.
			Stream embeddedZip = Assembly.GetCallingAssembly().GetManifestResourceStream("RepDaemon.WebService2.ui.zip");
			AddResourcesFromZip("/resource/ui/", new ZipInputStream(embeddedZip));
			AddResourcesFromDisk("/resource/ui/", zonePathAddResource);

			SetInjectionResolvers(API);

			// Fills each API call's environment with rights that depend on the kind of session;
			// requests with no WebServiceSession get no rights here.
			API.UserSessionEnvironmentDrainEvent += (env) =>
			{
				WebServiceSession session = env.HttpResponse.Request.Session as WebServiceSession;
				if (session != null)
				{
					if (session.IsProfil)
					{
						// Profile rights come from the cached parameter rights for the session's
						// number, read through a short-lived context.
						using (var ctx = ParentDaemon.CreateContext(env.Traitment))
							env.DefineRights(MetierParametreRight.GetCacheRights(ctx, session.No));
					}
					else if (session.IsService)
					{
						// Service sessions get a Rights object built with true, while other
						// sessions start from false and get only the client right.
						env.DefineRights(new Rights(true));
					}
					else
					{
						var tempDialogSession = new Rights(false);
						tempDialogSession.Add(CSTRights.RIGHT_CLIENT);
						env.DefineRights(tempDialogSession);
					}
					// The service flag is set for every WebServiceSession, whichever rights branch
					// ran.
					env.DefineIsService(session.IsService);
				}
			};
		}

		/// <summary>
		/// Rebuilds the web app list from the app store; the cache root is ZonePath/web-cache/apps.
		/// </summary>
		public void ReloadWebApps()
		{
			string path = Path.Combine(ParentDaemon.Config.ZonePath, "web-cache", "apps");

			WebApps.Clear();
			// Loops over a copy of the product list, so the store's own list is not enumerated
			// directly.
			foreach (var app in new List<AppInfo>(MetierAppAccess.GetAppStoreDescription().Products))
			{
				if (app.Type == AppInfo.AppType.Polaris || app.Type == AppInfo.AppType.Generic || app.Type == AppInfo.AppType.NodeJs || app.Type == AppInfo.AppType.Zip)
				{
					var webApp = new WebApp(path, app);
					WebApps.Add(webApp);
					// Each web app is added to the list before it registers its resources on this
					// server.
					webApp.SetupWebApp(this);
				}
				else if (app.Type == AppInfo.AppType.Api)
				{
					// An Api product must list its API class names, and the first one must equal
					// its Id; otherwise the reload throws and the remaining products are not
					// loaded.
					if (app.Api == null || app.Api.Length < 1 || app.Id != app.Api[0])
						throw new Exception($"L'id de l'Api \"{app.Id}\" ne concorde pas avec le nom des classes de l'Api ({(app.Api ?? new string[] { "none" })[0]}) !");
				}
			}
		}

		/// <summary>
		/// Once a certificate exists, an empty DNS-01 value is sent so the manager removes the
		/// challenge, and then the base handling runs.
		/// </summary>
		protected override async Task OnCertificateGeneratedAsync(string certificateFile, bool isRenew, CancellationToken ct)
		{
			// Indiquer au serveur DNS qu'on est à jour
			await ParentDaemon.ManagerLink.Manager.EndpointsUpdateDnsAsync(ParentDaemon.ManagerLink.ProductCode, ParentDaemon.ManagerLink.ServiceCode, new DnsUpdateRequest() { AcmeDns01 = "" }, ct);
			await base.OnCertificateGeneratedAsync(certificateFile, isRenew, ct);
		}

		protected override async Task OnDns01ValidationAsync(string dnsChallenge, CancellationToken ct)
		{
			// Polls once a second until the manager link exists; the token can end the wait.
			while (ParentDaemon.ManagerLink == null)
				await Task.Delay(1000, ct);

			// Le manager que l'on veut que le endpoint aie le challenge correspondant
			DnsUpdateResult task = await ParentDaemon.ManagerLink.Manager.EndpointsUpdateDnsAsync(ParentDaemon.ManagerLink.ProductCode, ParentDaemon.ManagerLink.ServiceCode, new DnsUpdateRequest() { AcmeDns01 = dnsChallenge }, ct);
			// A null result or a task id of 0 means there is nothing to wait for, so validation
			// goes on at once.
			if (task != null && task.TaskId != 0)
			{
				bool finished = false;
				while (!finished)
				{
					// Polls the manager task every 10 seconds until it finishes; the token can
					// stop both the delay and the loop.
					await Task.Delay(10000, ct);


					ServiceTaskStatus status = (await ParentDaemon.ManagerLink.Manager.EndpointsGetTaskStatusAsync(task.TaskId)).Status;
					switch (status)
					{
						case ServiceTaskStatus.Cancelled:
						// Cancelled and OnError abort validation with an exception, Finished ends
						// the loop, and any other status keeps polling.
						case ServiceTaskStatus.OnError: throw new Exception("Une erreur s'est produite sur le serveur de licences lors de la mise en place du challenge DNS-01");
						case ServiceTaskStatus.Finished: finished = true; break; // la validation pourra ensuite se faire
						case ServiceTaskStatus.New: break; // match sont attente
					}
				}
			}
		}

		/// <summary>
		/// Builds a SQL condition for profiles that are usable now: not quarantined, working,
		/// inside their hour range, and on an allowed weekday and month.
		/// </summary>
		public static string GetValidProfilSqlFilter(string alias)
		{
			DateTime now = DateTime.Now;
			// Days and months are stored as comma-framed lists, so on a Tuesday in March the
			// pattern tests '%,2,%' and '%,3,%'; DayOfWeek counts Sunday as 0.
			return $"({alias}.quarantaine = '0' AND {alias}.Work = '1' AND ((TIME '{now.ToString("T", CultureInfo.InvariantCulture)}', TIME '{now.ToString("T", CultureInfo.InvariantCulture)}') OVERLAPS ({alias}.WorkHourStart, {alias}.WorkHourEnd)) AND {alias}.WorkStrDays LIKE '%,{(int)now.DayOfWeek},%' AND {alias}.WorkStrMonths LIKE '%,{now.Month},%')";
		}

		/// <summary>
		/// Compares a submitted password with the stored value, hashing it when the stored value
		/// has a type prefix or comparing plain text otherwise.
		/// </summary>
		public bool CheckPassword(string storedHashedPassword, string submittedClearPassword)
		{
			// format {type}hash
			// types : "", "md5", "sha256"

			string compareHashed = storedHashedPassword;
			// With no type prefix both values stay as they are, and the final comparison is plain
			// text and case-sensitive.
			string compareClear = submittedClearPassword;

			// A leading underscore is treated as MD5: "_abc" becomes "{md5}abc".
			if (storedHashedPassword.StartsWith("_")) // Hashed MD5 older version
				storedHashedPassword = "{md5}" + storedHashedPassword.Substring(1);

			if (storedHashedPassword.StartsWith("{"))
			{
				int endTypeIdx = storedHashedPassword.IndexOf("}");
				if (endTypeIdx > 0)
				{
					HashAlgorithm hashAlgo = null;
					// The type is the text between the braces, lower-cased: "{SHA256}..." selects
					// SHA-256, and any other type throws NotSupportedException.
					switch (storedHashedPassword.Substring(0, endTypeIdx).Substring(1).ToLower())
					{
						case "md5": hashAlgo = MD5.Create(); break;
						case "sha256": hashAlgo = SHA256.Create(); break;
						default:
							throw new NotSupportedException($"le format de mot de passe {storedHashedPassword.Substring(0, endTypeIdx).Substring(1).ToLower()} n'est pas supporté");
					}

					// Stored hash and computed hex are both lower-cased, so the stored hex may be
					// in either case.
					compareHashed = storedHashedPassword.Substring(endTypeIdx + 1).ToLower();
					StringBuilder builder = new StringBuilder();
					foreach (byte data in hashAlgo.ComputeHash(Encoding.UTF8.GetBytes(submittedClearPassword)))
					{
						builder.AppendFormat("{0:X2}", data);
					}
					compareClear = builder.ToString().ToLower();
				}
			}

			// A "{date-hash}" password is accepted only when the stored password is not hashed,
			// because the signature is computed from the stored clear value.
			if (submittedClearPassword.StartsWith("{date-hash}", true, CultureInfo.InvariantCulture))
			{
				if (compareHashed != storedHashedPassword)
					throw new NotSupportedException("l'identification par signature de date n'est pas prise en charge quand le mot de passe est stocké sous forme de signature");
				compareClear = submittedClearPassword.Substring("{date-hash}".Length);

				using HashAlgorithm hashAlgo = SHA256.Create();
				DateTime now = DateTime.UtcNow;
				// Tries the current UTC minute and the five before it, so a signature made at
				// 10:02 is still accepted at 10:07 but not at 10:08.
				for (int i = 0; i <= 5; i++)
				{
					StringBuilder builder = new StringBuilder();
					// Each candidate is SHA-256 of "yyyy-MM-dd HH:mm" followed by the stored
					// password, written as lower-case hex.
					foreach (byte data in hashAlgo.ComputeHash(Encoding.UTF8.GetBytes($"{now.Year:0000}-{now.Month:00}-{now.Day:00} {now.Hour:00}:{now.Minute:00}{storedHashedPassword}")))
						builder.Append(data.ToString("X2"));
					compareHashed = builder.ToString().ToLower();
					if (compareHashed == compareClear)
						return true;

					now = now.AddMinutes(-1);
				}
				return false;
			}

			return compareHashed == compareClear;
		}

		/// <summary>
		/// Looks up a non-quarantined profile by user name with no password check; it returns 0 and
		/// "profil non trouvé" when no row matches.
		/// </summary>
		public long CheckUserLogin(ContexteReplicateur ctx, string user, out string errorMsg)
		{
			string errMsg = null;
			long no_profil_identifie = 0;

			StringBuilder sqlQuery = new StringBuilder();
			sqlQuery.Append("SELECT p.no_profil ");
			sqlQuery.Append("FROM profil AS p WHERE p.quarantaine = 0 AND p.utilisateur = '");
			sqlQuery.Append(FormatString.SqlEscape(user));
			sqlQuery.Append("'");

			ctx.SQLReader(sqlQuery.ToString(), (SQLReaderResult result) =>
			{
				// Only the first returned row is used; any later rows with the same name are
				// ignored.
				if (no_profil_identifie == 0 /*prise du premier profil*/)
				{
					errMsg = null;
					no_profil_identifie = result.DataReader.GetInt64(0);
				}
			});

			errorMsg = errMsg;
			if (errorMsg == null && no_profil_identifie == 0)
				errorMsg = "profil non trouvé";

			return no_profil_identifie;
		}

		/// <summary>
		/// Checks a login against the profile table and returns the profile number, or 0 with a
		/// reason in errorMsg.
		/// </summary>
		public long CheckUserLogin(ContexteReplicateur ctx, LinkType lnkType, string user, string password, out string errorMsg)
		{
			string errMsg = null;
			long no_profil_identifie = 0;

			DateTime now = DateTime.Now;
			StringBuilder sqlQuery = new StringBuilder();
			sqlQuery.Append("SELECT p.no_profil, p.password, p.outside_allowed, p.work, ");
			// Column 4 is the schedule test from GetValidProfilSqlFilter, computed by the database
			// for the current time.
			sqlQuery.Append($"(((TIME '{now.ToString("T", CultureInfo.InvariantCulture)}', TIME '{now.ToString("T", CultureInfo.InvariantCulture)}') OVERLAPS (p.WorkHourStart, p.WorkHourEnd)) AND p.WorkStrDays LIKE '%,{(int)now.DayOfWeek},%' AND p.WorkStrMonths LIKE '%,{now.Month},%')");
			sqlQuery.Append(" ");
			sqlQuery.Append("FROM profil AS p WHERE p.quarantaine = 0 AND p.utilisateur = '");
			sqlQuery.Append(FormatString.SqlEscape(user));
			sqlQuery.Append("'");

			ctx.SQLReader(sqlQuery.ToString(), (result) =>
			{
				// A rejected row leaves the number at 0, so later rows are still tested and each
				// one overwrites errMsg; the message that remains comes from the last row tested.
				if (no_profil_identifie == 0 /*prise du premier profil*/)
				{
					errMsg = null;
					// The checks run in a fixed order: disabled, outside access for external links
					// only, outside working hours, then password.
					if (result.DataReader.GetInt32(3) == 0)
					{
						errMsg = "profil désactivé";
						return;
					}
					else if (result.DataReader.GetInt32(2) == 0 && lnkType == LinkType.ExternalConnection)
					{
						errMsg = "profil inaccessible depuis l'exterieur du réseau";
						return;
					}
					else if (result.DataReader.GetInt32(4) == 0)
					{
						errMsg = "profil inaccessible en dehors des horaires définis";
						return;
					}
					else if (CheckPassword(result.DataReader.GetString(1), password) == false)
					{
						errMsg = "mot de passe incorrect";
						return;
					}
					no_profil_identifie = result.DataReader.GetInt64(0);
				}
			});

			errorMsg = errMsg;
			if (errorMsg == null && no_profil_identifie == 0)
				errorMsg = "profil non trouvé";
			return no_profil_identifie;
		}

		#endregion
		#region Various

		public void Logout(HttpSession sessionToDisconnection)
		{
			// Only WebServiceSession instances are destroyed; other session types are left
			// unchanged.
			if (sessionToDisconnection is WebServiceSession webServiceSession)
				ParentDaemon._SessionsManager.DestroySession(webServiceSession);
		}

		/// <summary>
		/// Return true if the given user is successfully identified or false either.
		/// </summary>
		public async Task<bool> RequestAuthorizationAsync(HttpResponse response, string user, string password)
		{
			try
			{
				string errorMsg = null;

				// The "!id-only!" user unlocks the interface dialog with a daily password instead
				// of a profile.
				if (user == "!id-only!")
				{
					string expectedPassword;
					if (ParentDaemon.Environment.LicenceID == null)
					{
						expectedPassword = password;
					}
					else
					{
						using var sha = new SHA1Managed(); DateTime now = DateTime.UtcNow;
						// Expected password: lower-case hex SHA-1 of a fixed prefix, the
						// lower-cased licence id and the UTC date as yyyyMMdd, so it changes at
						// UTC midnight.
						var hash = sha.ComputeHash(Encoding.UTF8.GetBytes($"INTERFACE_DIALOG_SECRET-{ParentDaemon.Environment.LicenceID.ToLower()}-Le-{$"{now.Year:D04}{now.Month:D02}{now.Day:D02}"}"));

						var builder = new StringBuilder();
						foreach (byte data in hash)
							builder.Append(data.ToString("X2"));
						expectedPassword = builder.ToString().ToLower();
					}

					if (password == expectedPassword)
					{
						// On success the address is reported to the Guard, any current session is
						// closed, and a dialog-access session is registered on this response.
						response.Request.HttpServer.Guard.AddSuccess(response.Request.RemoteEndpoint.Address);
						Logout(response.Request.Session);
						ParentDaemon._SessionsManager.RegisterSession(new WebServiceSessionIDialogAccess(), response);
						return true;
					}
					errorMsg = "mot de passe incorrect pour déverrouillage interface dialogue";
				}
				else if (user.StartsWith("{service}", true, CultureInfo.InvariantCulture))
				{
					// Nous refusons toutes les identifications de service
					errorMsg = "accès non autorisé pour les services";
					// Service logins return at once, without logging or a Guard failure.
					return false;
				}
				else
				{
					using (ContexteReplicateur ctx = await ParentDaemon.CreateContextAsync(ParentDaemon.CreateTraitment(LString.From("Identification maintenance"))).ConfigureAwait(false))
					{
						// The maintenance prefix is matched without regard to case; maintenance
						// needs an installed licence and the ParamsRemoteMaintenance parameter.
						if (user.StartsWith("{maintenance}", true, CultureInfo.InvariantCulture))
						{
							if ((ctx.IOLicence == null))
							{
								errorMsg = "licence non installée, accès maintenance impossible";
							}
							else if (ParentDaemon.CurrentGlobalParams.GetBool("ParamsRemoteMaintenance"))
							{
								using (HttpClient httpClient = new HttpClient())
								{
									string check = Guid.NewGuid().ToString();
									var url = new StringBuilder();

									url.Append(Cmds.CmdPASS.MaintenanceAccessURL);
									url.Append(@"?action=maintenance-access-start");
									url.Append(@"&licence_id=");
									url.Append(Uri.EscapeUriString(ctx.IOLicence.LicenceID.ToString()));
									url.Append(@"&passphrase=");
									url.Append(Uri.EscapeUriString(ctx.IOLicence.Passphrase.ToString()));
									url.Append(@"&check=");
									url.Append(check);
									url.Append(@"&nur=");
									url.Append(ParentDaemon.Environment.NUR.ToString());
									url.Append(@"&ip_user=");
									url.Append(Uri.EscapeUriString(response.Request.RemoteEndpoint.Address.ToString()));
									url.Append(@"&password=");
									url.Append(Uri.EscapeUriString(password));
									url.Append(@"&slot_id=");
									url.Append(response.Request.RemoteEndpoint.Port);

									// The remote server checks the maintenance password; the reply
									// is plain text lines.
									string result = await httpClient.GetStringAsync(url.ToString()).ConfigureAwait(false);

									// Replies longer than 10000 characters are rejected before any
									// split or parse.
									if (result.Length > 10000)
									{
										errorMsg = "tentative DDoS";
									}
									else if (result.StartsWith("OK"))
									{
										// si une "attaque" s'est produite avec des chaines dédiées, on ne fera pas planter le démon
										try
										{
											// vu le contrôle de taille ci-dessus, on a une split constanct pour résister aux agressions
											string[] data = result.Replace("\r", "").Split('\n');
											// Expected lines: "OK", a value, the licence id, the
											// check guid, the validity in minutes, a Base64
											// signature, then the maintenance session id.
											if (data.Length >= 6 && data[0] == "OK" && data[2].ToLower() == ctx.IOLicence.LicenceID.ToLower() && data[3] == check)
											{
												// Parsing here makes a non-numeric validity throw
												// into the catch below, so access is refused before
												// the signature is checked.
												int.Parse(data[4]); // minutesValidity

												// The signature must match the concatenation of the
												// first five lines, verified with SHA-512 against
												// the licence public key.
												if (IOLicence.IOLicence.ZALVARENPublicKey.VerifyData(Encoding.ASCII.GetBytes(data[0] + data[1] + data[2] + data[3] + data[4]), SHA512.Create(), Convert.FromBase64String(data[5])))
												{
													string maintenanceSessionId = data[6];
													string username = user.Substring("{maintenance}".Length);

													// "root" maps to profile 16384 with no lookup; any
													// other name must be an existing non-quarantined
													// profile.
													long no_profil_identifie = 16384;
													if (username != "root")
														no_profil_identifie = CheckUserLogin(ctx, username, out errorMsg);
													if (no_profil_identifie != 0)
													{
														Logs.Info("identification pour «{0}» acceptée", user);
														response.Request.HttpServer.Guard.AddSuccess(response.Request.RemoteEndpoint.Address);
														Logout(response.Request.Session);
														ctx.Logs.NF525.Audit240_OperationMaintenance($"Début télémaintenance : session n°{maintenanceSessionId}, utilisateur #{no_profil_identifie} ({username})", null);
														// The profile session carries the maintenance
														// session id and the validity minutes from the
														// reply, after an audit entry records the start.
														ParentDaemon._SessionsManager.RegisterSession(await WebServiceSessionProfil.CreateAsync(ctx, user, no_profil_identifie.ToString(), null, null, maintenanceSessionId, int.Parse(data[4])).ConfigureAwait(false), response);
														ParentDaemon.AccesMaintenance(ctx.ProgressTraitment, ctx.SqlConnection, username, TokenKind.Maintenance, maintenanceSessionId);
														return true;
													}
												}
											}
										}
										catch { } // bloqué par le contrôle de la longueur maxi ci-dessus, le reste est plus ou moins du debug
									}
									// Every maintenance path that does not return true ends with a
									// reason, so the failure is logged and reported to the Guard
									// below.
									if (errorMsg == "" || errorMsg == null)
										errorMsg = "accès maintenance refusé";
								}
							}
							else
							{
								errorMsg = "les accès maintenances sont désactivés";
							}
						}
					}
				}

				// Failures are logged and counted against the client address only when a reason
				// was set.
				if (errorMsg != null)
				{
					Logs.Info("identification pour «{0}» rejetée avec le motif suivant : {1}", user, errorMsg);
					response.Request.HttpServer.Guard.AddFail(response.Request.RemoteEndpoint.Address);
				}
			}
			catch (Exception err)
			{
				// Any exception, including a failed remote call, is logged and the login is
				// refused.
				Logs.Error(err, "erreur à l'identification d'un utilisateur");
			}
			return false;
		}

		#endregion
		#region Overrides

		/// <summary>
		/// Called when the "login" is requested. 
		/// The result indicates what to do (see AuthorizeMode info)
		/// </summary>
		protected override async Task<bool> OnRequestAuthorizationAsync(HttpResponse response, string user, string password)
		{
			// user insensitive case
			user = user.ToLower();

			// Une session actuelle valide de ce même utilisateur ?
			if (response.Request.Session is WebServiceSession actualSession && actualSession.ConnectName == user)
				return true;

			// Connection standard
			return await RequestAuthorizationAsync(response, user, password).ConfigureAwait(false);
		}
		#endregion
	}
}
