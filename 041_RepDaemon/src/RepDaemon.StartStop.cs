/*
 * Manages the replication service's lifecycle: startup checks, web-server binding and certificate
 * loading, staged shutdown, scheduled closing, and cleanup when a client slot detaches. OnStart
 * validates the environment and starts the embedded HTTP server, then OnStarted applies updates
 * and starts the scheduler and announcer. OnStop tears things down in stages of parallel tasks,
 * each stage bounded by a 30-second wait. On detach, the replication and TA connection counters
 * are decremented under _NbConnexionsTAMutex, and a returned token may be handed to another slot
 * that lacked one.
 */
using EmbeddedHttpServer.Utils;
using IDaemon;
using IOLicence;
using logger;
using LoadResources;
using Parametre;
using NetworkLayer.Comm;
using NetworkLayer.Utilitaires;
using RepClient;
using RepClient.Constantes;
using RepCommon;
using RepCommon.Utilitaires;
using RepDaemon.Threads;
using RepDaemon.Utilitaires;
using RepDaemon.WebService2;
using RepGestionBase;
using RepGestionBase.Utilitaire.IMessage;
using RepGestionSQL;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml.Serialization;
using TemplateObjet;
using TemplateObjet.API;

namespace RepDaemon
{
	/// <summary>Service de réplication hôte.</summary>
	public sealed partial class RepDaemon : ReplicationDaemon, IServiceDaemon
	{
		/// <summary>
		/// Runs when a slot detaches. If the slot carries session data, it closes any maintenance
		/// session by writing an audit entry, then sending the zipped access log online and by
		/// internal message. It then decrements the connection counters, returns the TA token,
		/// destroys the web session and marks the session offline.
		/// </summary>
		void RepDaemon_DetachedSlot(ProgressTraitment tt, VNWDaemon Daemon, VNWSlot Slot)
		{
			// Print files are purged for every slot, even one without context data.
			PurgeFileImpression(tt, Slot);
			if (Slot.ContextData != null)
			{
				RepDaemon rd = Daemon as RepDaemon;
				RepSessionData sd = (RepSessionData)Slot.ContextData;
				// audit maintenance
				if (sd.MaintenanceSessionId != null)
				{
					try
					{
						// The audit entry is written before the log-file check, so it is recorded
						// even when no access log exists.
						Slot.Logs.NF525.Audit240_OperationMaintenance(
							String.Format("Fin de la session n°{0} de télémaintenance", sd.MaintenanceSessionId));
						// The path is built by plain concatenation, so ZonePath is expected to end
						// with a directory separator.
						string logFile = rd.Config.ZonePath + "system" + Path.DirectorySeparatorChar
							+ "maintenance-access-log-" + sd.MaintenanceSessionId + ".log";
						if (File.Exists(logFile))
						{
							// Whatever happens below, the finally block hands this connection back
							// with Delock.
							DbConnection cnx = rd.SqlPool.GetConnection(tt, -1);
							try
							{
								ContexteReplicateur cr = new ContexteReplicateur(tt, rd.CreateEnvironment(), cnx);
								var imsg = new norroZo.IMail.MetierMsg(LoadPack.StringFormat(
									"Fin de l'accès maintenance n°{0}", sd.MaintenanceSessionId));
								StringBuilder imsgBody = new StringBuilder();
								imsgBody.AppendLine(LoadPack.StringFormat("Un accès de maintenance a été opéré sur votre service de réplication {0}."
									, rd.ToString()));
								imsgBody.AppendLine(LoadPack.StringFormat("Lors de cet accès se déroulant dans le cadre de notre programme de "
									+ "télémaintenance, un technicien agréé par nos services a eu accès à votre "
									+ "infrastructure en tant que {0} ({1}).", sd.TA.Username
									, TemplateObjet.EnumDescription.ReturnDescription(sd.TA.WorkingAs)));
								imsgBody.AppendLine();
								imsgBody.AppendLine(LoadPack.StringFormat("Cet accès à été autorisé par nos serveurs de sécurité sous la session"
									+ " n°{0}.", sd.MaintenanceSessionId));
								imsgBody.AppendLine();
								imsgBody.AppendLine(LoadPack.StringFormat("Si vous n'avez pas été prévenu ou désirez obtenir plus "
									+ "d'informations, contactez votre service technique en précisant le numéro de "
									+ "session ci-dessus."));
								imsgBody.AppendLine(LoadPack.StringFormat("Pour plus de sécurité, une copie des actions effectuées"
									+ " par notre technicien est jointe à ce message."));
								// The body is built as text lines, then CRLF breaks are turned
								// into HTML line breaks for the message.
								imsg.MessageBody = imsgBody.Replace("\r\n", "<br/>").ToString();
								// création de l'archive sécurisée
								using (FileStream fs = File.Create(logFile + ".zip"))
								{
									// The using blocks close the archive and its stream before the
									// same zip file is reopened for upload below.
									using (ZipSecurizedArchive jz = new ZipSecurizedArchive(fs))
									{
										jz.Password = null;
										jz.AddFile(logFile, Path.GetFileName(logFile));
									}
								}
								// An upload failure only logs a warning; the message with the zip
								// attached is still sent.
								try
								{
									// The query carries the escaped licence id and passphrase, the
									// NUR, the slot id and the maintenance session id.
									StringBuilder uploadUrl = new StringBuilder();
									uploadUrl.Append("https://licensing.example/licence-validation/");
									uploadUrl.Append("?action=maintenance-access-end&licence_id=");
									uploadUrl.Append(Uri.EscapeUriString(Licence.LicenceID));
									uploadUrl.Append("&passphrase=");
									uploadUrl.Append(Uri.EscapeUriString(Licence.Passphrase));
									uploadUrl.Append("&nur=");
									uploadUrl.Append(Environment.NUR.ToString());
									uploadUrl.Append("&slot=");
									uploadUrl.Append(Slot.Id.ToString());
									uploadUrl.Append("&session_id=");
									uploadUrl.Append(sd.MaintenanceSessionId.ToString());
									HttpClient hc = new HttpClient();
									hc.Encoding = Encoding.UTF8; // force UTF8 encoding for server response
									if (_config.Proxy != null)
										hc.Proxy = _config.Proxy.CreateProxyFromURL();
									using (FileStream fs = File.Open(logFile + ".zip", FileMode.Open))
										hc.ChunkUploadFile(uploadUrl.ToString(), Path.GetFileName(logFile + ".zip"), fs);
								}
								catch (Exception rex) {
									Logs.Warning(LoadPack.Translate("Impossible d'envoyer le rapport de maintenance en ligne : ") + rex.Message);
								}
								imsg.AddAttachment(MetierMsgAttachement.CreateFromFile(logFile + ".zip",
									"journal-telemaintenance-" + sd.MaintenanceSessionId + ".log.zip", true));
								imsg.SystemSend(cr, norroZo.IMail.TypeInfoSyst.Info);
								// The plain log is deleted only after the message is sent; any
								// earlier exception leaves it in place and is logged as a warning.
								File.Delete(logFile);
							}
							catch (Exception ex) { Slot.Logs.Warning(ex); }
							finally
							{
								rd.SqlPool.Delock(cnx);
							}
						}
					}
					catch (Exception ex) { Slot.Logs.Warning(ex, "Erreur lors de la constitution du journal de maintenance"); }
				}

				try
				{
					// The replication counter is clamped at zero, so repeated detaches cannot
					// drive it negative.
					if ((sd.SessionMode & SessionType.ISREPLICATION) > 0 && sd.bIsLoggued && sd.Service != null)
					{
						lock (_NbConnexionsTAMutex)
						{
							this._NbConnexionsREP--;
							if (this._NbConnexionsREP < 0)
								this._NbConnexionsREP = 0;
						}
					}

					// GiveTokenBack takes the token by ref and sets sd.TA.UsedToken to null. It is
					// called outside the counter lock because it takes LTokensMutex itself.
					if (sd.TA != null && sd.TA.UsedToken != null)
					{
						lock (_NbConnexionsTAMutex)
						{
							_NbConnexionsTA--;
							if(_NbConnexionsTA < 0)
                            {
								_NbConnexionsTA = 0;
                            }
						}
						GiveTokenBack(tt, ref sd.TA.UsedToken);
					}
				}
				finally
				{
					// The finally block makes sure the web session is destroyed and the mode reset
					// to OFFLINE even if counter or token handling throws.
					if (sd.WebSession != null)
						rd._SessionsManager.DestroySession(sd.WebSession);
					sd.SessionMode = RepCommon.Utilitaires.SessionType.OFFLINE;
				}
			}
		}

		/// <summary>
		/// Libère un jeton de session.
		/// </summary>
		/// <param name="usedToken">Jeton libérant.</param>
		/// <returns>Nombre de sessions influencées.</returns>
		public int GiveTokenBack(ProgressTraitment tt, ref Token usedToken)
		{
			// Counts slots holding a token each time they are scanned. Because the scan restarts
			// after every hand-over, a slot seen in several passes is counted several times.
			int number = 0;
			using (tt.Doing("Libération d'un jeton de session"))
			{
				lock (LTokensMutex)
				{
					// The released token loses its active and not-enough flags and becomes unused.
					// The caller's reference is nulled so the session no longer holds it.
					usedToken.State &= ~(TokenState.IsActive);
					usedToken.State &= ~(TokenState.IsNotEnough);
					usedToken.State |= TokenState.IsUnused;
					Token tempTok = usedToken;
					usedToken = null;
					// The slot array is read once, so every pass scans the same snapshot.
					VNWSlot[] avnws = Slots;
					bool restart = true;
					// Each pass looks for a slot whose token is flagged not-enough and whose
					// WorkingAs matches the free token's original kind. On a match, the free token
					// becomes that slot's active token and the slot's old token, reset to unused,
					// becomes the new free token. The scan then restarts. Example: a freed token
					// of kind A goes to a slot working as A, and that slot's old token is offered
					// to the remaining slots.
					while (restart)
					{
						restart = false;
						// An exception ends the scan after a warning, because restart is set only
						// after the reload notice has been planned.
						try
						{
							foreach (VNWSlot ws in avnws)
							{
								var data = ws.ContextData as RepSessionData;
								var tadata = data == null ? null : data.TA;
								RepSessionData.TAPart tapart = tadata;
								if (data == null || tapart == null || tapart.UsedToken == null)
									continue;
								number++;
								if ((tapart.UsedToken.State & TokenState.IsNotEnough) > 0 &&
									tempTok.OriginalToken.Kind == tapart.WorkingAs)
								{
									tempTok.State |= TokenState.IsActive;
									tempTok.State &= ~TokenState.IsUnused;
									Token tok = tapart.UsedToken;
									tapart.UsedToken = tempTok;
									tok.State |= TokenState.IsUnused;
									tok.State &= ~TokenState.IsActive;
									tok.State &= ~TokenState.IsNotEnough;
									tempTok = tok;
									// The slot is told to reload its user information, since its
									// token changed.
									ws.PlanPacket(tt, VNWPacket.BuildNotice("RELOAD", "USERINFOS"));
									// après rebouclage, on refait la boucle
									restart = true;
									break;
								}
							}
						}
						catch (Exception ex) { tt.Logs.Warning(ex); }
					}
				}
			}
			// Pending token transfers run only after the token lock has been released.
			RunPendingTokensTransferts();
			return number;
		}

		/// <summary>Retourne le nom de la machine correspondant au certificat.</summary>
		private string GetWebCertificateDomain()
		{
			// The host name is "nur", then the NUR, a dot, the licence id and a fixed suffix, all
			// lowercased. For example, NUR 12 and licence ABC give nur12.abc followed by the
			// suffix.
			return ("nur" + _environment.NUR.ToString() + "." + Licence.LicenceID + ".stores-hub.example").ToLower();
		}

		/// <summary>
		/// Charge le certificat SSL validé pour le domaine spécifié dans la licence
		/// </summary>
		private async Task LoadWebCertificateAsync(ProgressTraitment tt)
		{
			// Without an installed licence, nothing is loaded and neither Env.Domain nor the
			// metrics are updated.
			if (!Installed)
			{
				Logs.Warning("Impossible de charger le certificat : aucune licence valide installée");
				return;
			}

			var domain = GetWebCertificateDomain();
			Env.Domain = domain;
			using (tt.Doing("Chargement du certificat web"))
			{
				// The semaphore serialises certificate reloads. The wait honours tt's
				// cancellation, while the load itself uses CoreTraitment's token.
				await _ReloadingCertificateMutex.WaitAsync(tt.CancellationToken).ConfigureAwait(false);
				try
				{
					// The SAN option defaults to false when no global parameters are loaded.
					bool enableSANForRenew = CurrentGlobalParams?.GetBool("san_certificate_on_renew") ?? false;
					bool changed = await _IWebService.LoadCertificateAsync(
						domain, true, enableSANForRenew, CoreTraitment.CancellationToken).ConfigureAwait(false);
					// using default service certificate if none was found
					if (!changed)
						_IWebService.SetDefaultSSLCert(ServiceCertificate, true);
				}
				finally { _ReloadingCertificateMutex.Release(); }
			}
			// Metrics are collected after the semaphore is released. cert_is_san is true when the
			// certificate carries more than one name.
			IOLicence.MetricsManager.App.Collect("dyndns", domain, forceSend: false);
			var currentCert = _IWebService.SSLCertificate;
			if (currentCert != null)
			{
				IOLicence.MetricsManager.App.Collect("cert_expiration_date",
					currentCert.GetExpirationDateString(), forceSend: false);
				IOLicence.MetricsManager.App.Collect("cert_is_san",
					_IWebService.GetCertificatNames(currentCert).Count > 1, forceSend: false);
			}
		}

		/// <summary>
		/// Pairs each listen address (split on commas, spaces or semicolons) with each distinct
		/// nonzero port, yielding http on the port and https on the port plus 443. For example,
		/// ports 80 and 8080 give http 80, https 523, http 8080 and https 8523 for each address.
		/// The list is stored space-separated in BindAddressesList.
		/// </summary>
		internal void BuildBindAddressesList()
		{
			List<string> result = new List<string>();
			// The set drops the duplicate when AutoPort equals ListenPort.
			HashSet<int> ports = new HashSet<int>();
			int mainPort = _config.AutoPort;
			if (mainPort > 0)
				ports.Add(mainPort);
			ushort altPort = _config.ListenPort;
			if (altPort > 0)
				ports.Add(altPort);

			foreach (string addr in _config.ListenAddress.Split(new char[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				foreach (int port in ports)
				{
					result.Add(new UriBuilder("http", addr, port).Uri.ToString());
					// UriBuilder throws on an unparsable address, or when port plus 443 exceeds
					// 65535. That happens for any port above 65092.
					result.Add(new UriBuilder("https", addr, port + 443).Uri.ToString());
				}
			}

			// A master also listens in https on ServicePort, unless it equals StdListenPort plus
			// 443.
			var secPort = _config.ServicePort;
			// un serveur maître a un port de service optionnel en 'https'
			if (_config.IsMasterRep && secPort > 0 && secPort != _config.StdListenPort + 443)
			{
				foreach (string addr in _config.ListenAddress.Split(new char[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries))
					result.Add(new UriBuilder("https", addr, secPort).Uri.ToString());
			}
			_IWebService.Configuration.BindAddressesList = String.Join(" ", result);
		}

		/// <summary>
		/// Démarre le serveur web intégré à Polaris
		/// </summary>
		internal void StartHttpService()
		{
			// The bind list is rebuilt here so configuration changes made since OnStart are
			// applied.
			BuildBindAddressesList();
			// démarrage explicite
			_IWebService.Start();
			// MAJ 'metrics' du premier port SSL d'écoute
			int port = 0;
			foreach (var p in _IWebService.CurrentlyListenOn)
			{
				if (p.SSL)
				{
					port = p.Port;
					break;
				}
			}
			Env.SecuredPort = port;
			IOLicence.MetricsManager.App.Collect("std_port", _config.StdListenPort, forceSend: false);
			IOLicence.MetricsManager.App.Collect("secured_port", Env.SecuredPort, forceSend: false);
			if (_config.IsMasterRep)
				IOLicence.MetricsManager.App.Collect("service_port", _config.ServicePort, forceSend: false);

		}

		/// <summary>
		/// Any exception is logged as critical and returns false, so base.OnStart runs only when
		/// every step succeeds. The licence is loaded before persistent data and certificate
		/// validation are set up.
		/// </summary>
		protected override bool OnStart()
		{
			try
			{
				using (var tt = CreateTraitment(StringAddons.ToLString("Démarrage")))
				{
					// The PID file is created only once across restarts of the service object.
					if (_PIDFILE == null)
						_PIDFILE = new PidFile(_config.ZonePath);

					_IWebService.Configuration = new EmbeddedHttpServer.HttpConfig();
					_IWebService.Configuration.SSLCertsStorePath = "/etc/polaris/certs";
					// vérification explicite des adresses d'écoute pour éviter de planter si une adresse utilisée est invalide
					BuildBindAddressesList();

					if (_config.OpenRouterPortWithUPNP)
						_IWebService.SetUPNPAutoConfig(_config.IsMasterRep, _config.Name());

					_config.LocalConfigChange += _config_LocalConfigChange;
					_config.RemoteConfigChange += _config_RemoteConfigChange;
					_config.ApplyLocalChanges();

					// On Windows, startup waits up to 20 seconds for the WMI service. Any failure
					// aborts startup with an explanatory exception.
					if (System.Environment.OSVersion.VersionString.Contains("Windows"))
					{
						try
						{
							ServiceController service = new ServiceController("winmgmt");
							if (service.Status != ServiceControllerStatus.Running)
								service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 20));
						}
						catch { throw new InvalidOperationException(LoadPack.Translate("Démarrage impossible ! Veuillez vous assurez que le service \"Infrastructure de gestion Windows\" soit bien démarré !")); }
					}

					// A UEG_Exception is recorded in _RequirementError instead of aborting
					// startup; any other error is only logged.
					try
					{
						RepStream.CheckPreRequisite(1);
					}
					catch (UEG_Exception ex)
					{
						_RequirementError = ex.Message;
					}
					catch (Exception ex)
					{
						Logs.Warning(ex, "Erreur à la vérification des pré-requis, on assume que tout est bon !");
					}

					// vérif espace disque libre pour fichier d'échanges, services dynamiques...
					foreach (DriveInfo di in DriveInfo.GetDrives())
					{
						// Only drives hosting ZonePath or TmpExePath are checked. Less than 1 GiB
						// (1073741824 bytes) free records an error, and a later drive overwrites
						// an earlier message.
						if (di.Name == Path.GetPathRoot(_config.ZonePath) || di.Name == Path.GetPathRoot(_config.TmpExePath))
						{
							if (di.Name == Path.GetPathRoot(_config.ZonePath))
								IOLicence.MetricsManager.App.Collect("zone_disk_available_size", di.AvailableFreeSpace, forceSend: false);
							if (di.Name == Path.GetPathRoot(_config.TmpExePath))
								IOLicence.MetricsManager.App.Collect("tmp_disk_available_size", di.AvailableFreeSpace, forceSend: false);
							if (di.AvailableFreeSpace < 1024 * 1024 * 1024)
								_RequirementError = LoadPack.StringFormat("Espace libre insuffisant sur le lecteur {0}", di.Name);
						}
					}

					LoadLicence(tt);
					InitPersistentData();

					// server-keys.xml is read from LicencePath when it is set, otherwise from the
					// local folder under the startup path.
					RepStream.ChangeCertificatesValidation((_config.LicencePath != "" && _config.LicencePath != null) ? Path.Combine(_config.LicencePath, "server-keys.xml") : Path.Combine(Application.StartupPath, "local/server-keys.xml"));
					// CheckOrFindBddUtilities runs as part of this audit call; its result is
					// logged as the psql entry.
					Logs.Audit("Démarrage du serveur en version {0} (os: {1}, net: {2}, psql: {3}, culture: {4})",
						LoadPack.ProductVersionToString(),
						VersionOs.NameOs(System.Environment.OSVersion),
						System.Environment.Version.ToString(),
						CheckOrFindBddUtilities(tt),
						LoadPack.CurrentCulture.ToString());

					// NF525 2021-01-01 démarrage de l'application
					Logs.NF525.Audit80_DemarrageApplicatif(string.Format("Démarrage du serveur en version : {0}", LoadPack.ProductVersionToString()));
					Logs.NF525.AuditFonctionEditeur(FonctionEditeurAuditNF525.SIEM_DemarrageArretApplication, LoadPack.ProductVersionToString());
					// /NF525

					PurgesUpdates(tt, LoadPack.ProductVersion);

					// An announcer start failure is only logged, so startup continues.
					try { _Announcer.Start(); }
					catch (Exception ex) { Logs.Warning(ex, "Erreur à la vérification des pré-requis, on assume que tout est bon !"); }

					// Certificate loading runs in the background, and StartHttpService does not
					// wait for it.
					if (_environment != null)
						// La récupération du certificat est faite en tâche de fond mais on a besoin du NUR, donc il faut que l'environnement soit chargé
						BackgroundTaskRun(LoadWebCertificateAsync);

					StartHttpService();
				}
			}
			catch (Exception ex)
			{
				Logs.Critical(ex);
				return false;
			}
			return base.OnStart();
		}

		protected override void OnStarted()
		{
			// If the update archive is applied (MAJFile returns true) or any error occurs,
			// CancelException propagates and nothing else below starts.
			base.OnStarted();
			try
			{
				string MAJExtension = GetUpdateArchive();
				if (MAJFile(base.CoreTraitment, ULog.AppLog, MAJExtension, false, 1) == true)
					throw new CancelException();
			}
			catch
			{
				throw new CancelException();
			}
			try
			{
				// Isolation mode is on when its path exists, either as a file or as a directory.
				this._IsolationMode = File.Exists(GetIsolationFile()) || Directory.Exists(GetIsolationFile());
				this._ModeEcoleCaisse = File.Exists(GetModeEcoleCaisseFile());

				// Installation des MAJ eventuelles
				try
				{
					using (ContexteReplicateur cr = CreateContext(CoreTraitment))
					{
						cr.AssureSqlConnection();
						if (InstallUpdates(cr, 1, false))
							throw new CancelException();
					}
				}
				catch { }

				// Blocks until the scheduler heart has finished starting.
				Task.WaitAll(new Task[] {
					// Démarrage du timer
					Heart.Start(CoreTraitment),
				});
				// Initialisation et démarrage de l'Announcer
				_Announcer.AddService(Licence, base.Config);
				Announce(base.CoreTraitment);
			}
			catch (Exception ex)
			{
				Logs.Critical(ex);
				this.Stop();
			}
			this.StartServices();
		}

		/// <summary>
		/// Runs an asynchronous stop step on the thread pool inside a child traitment named after
		/// the step. Exceptions are logged to CoreTraitment, so the registered task never faults.
		/// The task is added to endTasks under its title for WaitForSafeTermination.
		/// </summary>
		private void SafeStopTraitment(ProgressTraitment tt, IList<KeyValuePair<string, Task>> endTasks, string title, Func<ProgressTraitment, Task> traitment)
		{
			endTasks.Add(new KeyValuePair<string, Task>(title, Task.Run(async () =>
			{
				try
				{
					using (ProgressTraitment stopTraitment = new ProgressTraitment(LoadResources.LString.From("Arrêt : {0}", title), tt))
					using (stopTraitment.LogDoing(title))
					{
						await traitment.Invoke(stopTraitment).ConfigureAwait(false);
					}
				}
				catch (Exception ex) { CoreTraitment.Logs.Warning(ex, "Erreur lors de l'arrêt '{0}'", title); }
			})));
		}

		/// <summary>
		/// Synchronous counterpart that logs failures to the child traitment. A lambda that returns
		/// a Task, such as the Heart.Stop step, binds to the Func overload instead, so its task is
		/// awaited.
		/// </summary>
		private void SafeStopTraitment(ProgressTraitment tt, IList<KeyValuePair<string, Task>> endTasks, string title, Action<ProgressTraitment> traitment)
		{
			endTasks.Add(new KeyValuePair<string, Task>(title, Task.Run(() =>
			{
				using (ProgressTraitment stopTraitment = new ProgressTraitment(LoadResources.LString.From("Arrêt : {0}", title), tt))
				{
					try
					{
						using (stopTraitment.LogDoing(title))
						{
							traitment.Invoke(stopTraitment);
						}
					}
					catch (Exception ex) { stopTraitment.Logs.Warning(ex, "Erreur lors de l'arrêt '{0}'", title); }
				}
			})));
		}

		/// <summary>
		/// Polls about once a second for at most waitSeconds rounds, removing completed tasks, and
		/// returns true once the list is empty. Tasks that do not finish stay in the list, so later
		/// stages wait on them again and OnStop can report them.
		/// </summary>
		private async Task<bool> WaitForSafeTermination(ProgressTraitment tt, IList<KeyValuePair<string, Task>> endTasks, int waitSeconds)
		{
			using (tt.Doing("Attente arrêt"))
			{
				for (int time = 0; time < waitSeconds; time++)
				{
					var ar = endTasks.ToArray();
					foreach (var t in ar)
						if (t.Value.IsCompleted)
							endTasks.Remove(t);

					if (endTasks.Count == 0)
						break;
					await Task.Delay(1000).ConfigureAwait(false);
				}
				return endTasks.Count == 0;
			}
		}

		protected override bool OnStop()
		{
			var stopTt = new ProgressTraitment(LoadResources.LString.From("Arrêt du service"));
			using (stopTt.LogDoing("Arrêt du service"))
			{
				// Auto-flush makes log lines written during shutdown reach their destination
				// immediately.
				LogSystem.AutoFlush = true;
				_Ready = false;

				// adding low-level stop to rest API
				if (_IWebService != null)
					_IWebService.RestAPI.IsServiceEnabled = false;

				Logs.NF525.Audit40_ArretApplicatif("Arret du service de réplication");

				// kick la plupart des utilisateurs
				AdministrativeKick(stopTt, RepBrokeReason.ServiceStop, SessionType.OFFLINE | SessionType.ISREPLICATION | SessionType.ISDIFFUSION | SessionType.ISUPDATER);

				// Stop steps run in stages. The sales cleanup, announcer, heart and sub-services
				// stop in parallel with a 30-second wait. SQL connections are closed next, and the
				// web server is stopped last.
				List<KeyValuePair<string, Task>> endTasks = new List<KeyValuePair<string, Task>>();

				// suppression des ventes en mémoire
				SafeStopTraitment(stopTt, endTasks, "Nettoyage des ventes", async (tt) =>
				{
					await SuppressionVenteMemoireAll(Logs);
				});

				// Arrêt de l'annonceur
				SafeStopTraitment(stopTt, endTasks, "Arrêt de l'annonceur", (tt) =>
				{
					_Announcer.Stop();
				});

				// Arrêt du timer
				SafeStopTraitment(stopTt, endTasks, "Arrêt du coeur d'ordonnancement", (tt) =>
				{
					// Returning the task selects the Func overload, so the heart stop is awaited.
					return Heart.Stop(tt);
				});

				// arrêt des sous-services
				SafeStopTraitment(stopTt, endTasks, "Arrêt des sous-services", (tt) =>
				{
					StopServices(tt);
				});

				// Task.WaitAll on a single task blocks this thread until that wait completes.
				Task.WaitAll(new Task[] { WaitForSafeTermination(stopTt, endTasks, 30) });

				// empêche des thread de réouvrir des connexions sql
				SqlPool.IsOpen = false;
				// New SQL connections are refused and the core traitment is cancelled, then a
				// 5-second pause lets threads react before connections are closed.
				CoreTraitment.SystemCancel();
				Thread.Sleep(5000);

				// Fermeture des connexions base de données
				SafeStopTraitment(stopTt, endTasks, "Fermeture des connexions SQL", (tt) =>
				{
					SqlPool.CloseConnections(tt);
				});
				Task.WaitAll(new Task[] { WaitForSafeTermination(stopTt, endTasks, 30) });

				// Arrêt du serveur web embarqué
				if (_IWebService != null)
				{
					SafeStopTraitment(stopTt, endTasks, "Fermeture du serveur web intégré", async (tt) =>
					{
						await _IWebService.StopAsync(30).ConfigureAwait(false);
					});
				}
				Task.WaitAll(new Task[] { WaitForSafeTermination(stopTt, endTasks, 30) });

				// Steps still running at this point are only reported; they are not awaited
				// further.
				foreach (var kv in endTasks)
					if (kv.Value.IsCompleted != true)
						CoreTraitment.Logs.Warning("Le traitement {0} n'a pas pu être arrêté correctement et sera abandonné.", kv.Key);

				using (stopTt.LogDoing("Arrêt général"))
				{
					base.OnStop();
				}
			}
			// Logging is closed after base.OnStop, and the method returns true whatever the stop
			// steps did.
			LogSystem.Close();
			return true;
		}

		/// <summary>
		///  Accès thread-safe en lecture
		///  à l'heure de déclenchement de l'arret/restart planifié
		/// </summary>
		public DateTime PlanifiedClosing
		{
			get
			{
				// A fixed sentinel DateTime is returned when no close is scheduled.
				if (_PlanifiedClosingThread == null)
					return new DateTime(2000, 1, 1);

				return _PlanifiedDateTime;
			}
		}

		/// <summary>
		///  Planifie l'arrêt du service.
		/// </summary>
		/// <param name="second">Délai avant l'arrêt, en secondes.</param>
		public void PlanifyClose(int second)	// secondes
		{
			// Uses the core traitment for the client notification.
			PlanifyClose(CoreTraitment, second);
		}

		public void PlanifyClose(ProgressTraitment PlanifyTraitment, int second)
		{
			// The check is repeated under the lock, so only one closing thread can be created.
			if (this._PlanifiedClosingThread != null)
				return;
			lock (this._PlanifiedClosingMutex)
			{
				if (_PlanifiedClosingThread != null)
					return;
				// Clients are warned up front only when the delay exceeds 10 seconds.
				if (second > 10)
					Notify(PlanifyTraitment, "PLANIFIED_CLOSE", (object)second, SessionType.ISDIFFUSION, null);
				// The thread sleeps for the delay minus 5 seconds, sends the CLOSE message and
				// sleeps 5 more seconds; for example, 60 gives 55 plus 5. With a delay of 5 or
				// less, only the final 5-second wait remains. The service stops only if the field
				// is still set, and CancelClose nulls it.
				this._PlanifiedClosingThread = new Thread(() =>
				{
					using (var tt = CreateTraitment(LString.From("Fermeture du service planifiée pour {0} à {1}",
						DateTime.Now.AddSeconds(this._PlanifiedCloseTime).ToLongDateString(),
						DateTime.Now.AddSeconds(this._PlanifiedCloseTime).ToLongTimeString())))
					{
						using (tt.LogDoing("Attente"))
						{
							if (_PlanifiedCloseTime > 5)
								Thread.Sleep((_PlanifiedCloseTime - 5) * 1000);
							Notify(tt, "MSG", "CLOSE", SessionType.ISDIFFUSION, (VNWSlot)null);
							Thread.Sleep(5000);
						}
						Thread thread = _PlanifiedClosingThread;
						_PlanifiedClosingThread = (Thread)null;
						if (thread != null)
							this.Stop();
					}
				});
				this._PlanifiedClosingThread.Name = "CLOSE";
				// The delay is stored before Start, so the thread and its traitment title read the
				// value just set.
				this._PlanifiedCloseTime = second;
				this._PlanifiedDateTime = DateTime.Now.AddSeconds((double)second);
				this._PlanifiedClosingThread.Start();
			}
		}

		/// <summary>
		/// The thread is taken and cleared under the lock, so a running close thread sees null and
		/// does not call Stop. It is then aborted outside the lock.
		/// </summary>
		public void CancelClose(ProgressTraitment tt)
		{
			Thread thread = (Thread)null;
			lock (this._PlanifiedClosingMutex)
			{
				thread = this._PlanifiedClosingThread;
				this._PlanifiedClosingThread = (Thread)null;
			}
			if (thread == null)
				return;
			tt.Logs.Info("Annulation de la fermeture demandée!");
			thread.Abort();
		}

		/// <summary>
		/// Returns true at once when nothing is scheduled; otherwise it joins the close thread, and
		/// -1 waits without limit.
		/// </summary>
		public bool WaitForStop(int timeout = -1)
		{
			Thread thread = this._PlanifiedClosingThread;
			if (thread == null)
				return true;
			return thread.Join(timeout);
		}
	}
}
