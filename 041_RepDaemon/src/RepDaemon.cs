/*
 * Manages software updates for the replication daemon and exposes its state to callers. Archives
 * are fetched into the zone's update folder, either by a background check (AutoDownloadUpdates) or
 * on request (DownloadUpdate). _UpdateDownloadMutex keeps those two fetches from running at the
 * same time. PlanUpdate only records the wanted date as a single queued job. MAJFile, serialized
 * by _UpdateMutex, extracts a signed archive, writes an argument file, arranges for the daemon to
 * close and then starts an external updater. The properties at the end read daemon fields, and the
 * SyncInProgress setter blocks or unblocks operations depending on the synchronization step.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Threading;
using System.Web.SessionState;
using EmbeddedHttpServer.Utils;
using ICSharpCode.SharpZipLib.Zip;
using IOLicence;
using LoadResources;
using logger;
using Npgsql;
using NetworkLayer;
using NetworkLayer.Utilitaires;
using PlugIns;
using RepClient;
using RepClient.Utilitaires;
using RepCommon;
using RepCommon.Utilitaires;
using RepDaemon.WebService2;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMessaging = RepClient.RepMessaging;
using RepMetier;
using RepDaemon.Utilitaires;
using RepDaemon.Threads;
using IDaemon;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using norteRo.Metier.BaseSetup;
using Encoding = System.Text.Encoding;

namespace RepDaemon
{
	public sealed partial class RepDaemon : ReplicationDaemon, IServiceDaemon
	{
		/// <summary>
		/// Runs only on Unix, where it sets _ExePath to the folder of the first command-line
		/// argument with exactly one trailing separator, e.g. "/opt/app/daemon.exe" gives
		/// "/opt/app/". On other platforms it leaves _ExePath untouched.
		/// </summary>
		static RepDaemon()
		{
			if (System.Environment.OSVersion.Platform == PlatformID.Unix)
			{
				_ExePath = Path.GetDirectoryName(System.Environment.GetCommandLineArgs()[0]).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			}
		}

		/// <summary>
		/// Returns true only when the archive was extracted and the updater was started; an empty
		/// file name returns false and does nothing. If extraction fails, the archive is deleted
		/// and a wrapped exception is thrown. If launching fails, a different wrapped exception is
		/// thrown and the archive is kept.
		/// </summary>
		public bool MAJFile(ProgressTraitment ProgressTraitment, ULog logs, string file, bool PlanStop, int WaitTime)
		{
			lock (_UpdateMutex)
			{
				var result = false;
				if (file != String.Empty)
				{
					using (ProgressTraitment.LogDoing("Installation de la mise à jour «{0}»...", file))
					{
						logs.Debug("Il existe des mises à jour en attente, contrôle pour installation...");
						Notify(ProgressTraitment, "MSG", "UPDATEFOUND");

						var patchsDirs = new List<string>();

						Version VersionPack;

						FileInfo exeFilePath;
						string tmpUpdatesPath;

						try
						{
							// The version is read from the archive name, and comparing its major
							// number with the running product's major number chooses which audit
							// entry is logged.
							VersionPack = Utilitaires.GestionMiseAJour.GetVersion(file);

							if (LoadPack.ProductVersion.Major != VersionPack.Major)
								logs.NF525.Audit250_InstallationNouvelleVersionMajeurDuLogiciel(VersionPack);
							else
								logs.NF525.Audit255_InstallationNouvelleVersionMineurDuLogiciel(VersionPack);

							// Extraire dans un dossier tmp commun à tous les patches si probblème d'archive corrompue aucun patchs n'est appliqué
							exeFilePath = new FileInfo(Process.GetCurrentProcess().MainModule.FileName);

							using (var fs = File.OpenRead(file))
							{
								// The temporary folder sits next to the running executable. It is
								// deleted first so files left by an earlier attempt cannot mix
								// with this archive, and a failed delete (for example, no such
								// folder) is ignored.
								tmpUpdatesPath = exeFilePath.DirectoryName + Path.DirectorySeparatorChar + "update-tmp";
								try
								{
									Directory.Delete(tmpUpdatesPath, true);
								}
								catch
								{
								}

								Directory.CreateDirectory(tmpUpdatesPath);
								// The reader is given a single embedded public key. Any exception
								// from opening, reading or expanding the archive reaches the catch
								// below.
								using (
										var zis = new ZipSecurizedArchiveReader(fs,
												new RSACryptoServiceProvider[]
												{
														IOLicence.IOLicence.ZALVARENPublicKey
												}))
								{
									zis.ExpandTo(tmpUpdatesPath);
									patchsDirs.Add(tmpUpdatesPath);
								}
							}
						}
						catch (Exception exc)
						{
							File.Delete(file);
							throw new Exception(
									LoadPack.StringFormat("Erreur à la décompression de la mise à jour «{0}» !", file),
									exc);
						}

						try
						{
							// patchsDirs holds at most the one temporary folder, so a count above
							// zero means extraction succeeded.
							if (patchsDirs.Count > 0)
							{
								result = true;

								if (Utilitaires.GestionMiseAJour.GetVersion(file) != null)
								{
									this.PurgesUpdates(ProgressTraitment, LoadPack.ProductVersion);
								}

								// These settings are saved into an argument file at the
								// SaveIntoArgsFile call, and only that file's path is passed to
								// the updater.
								UpdateParams uargs = new UpdateParams();
								uargs.WorkingDir = _ExePath;
								uargs.ExeMode = _ExecutingMethod;
								uargs.ExeFullFile = _ExecutingFile;
								uargs.ConfFile = this._ConfigFilename;
								// When running as a service, this finds which installed service is
								// this process. For each service whose name contains "polaris" in
								// any case, it runs "sc qc" and reads the binary path line, taking
								// the text after the first colon, e.g. BINARY_PATH_NAME :
								// "C:\App\d.exe" gives C:\App\d.exe. If that equals the current
								// command line with quotes removed, ignoring case, the service
								// name is given to the updater.
								if (_ExecutingMethod == UpdateParams.ExecutingMethod.Service)
								{
									var services = ServiceController.GetServices();
									for (int i = 0; i < services.Length; i++)
									{
										var sc = services[i];
										if (sc.ServiceName.ToLower().Contains("polaris"))
										{
											string serviceBinaryPath = "";
											ProcessCaller pc = new ProcessCaller("sc", "qc \"" + sc.ServiceName + "\" 5000", "", null);
											pc.StdOutReceived += delegate(ProcessCaller c, string tmp)
											{
												string s = tmp.Trim(' ', '\t').Replace("\"", "");
												logs.Info("tmp : " + s);
												if (s.StartsWith("binary_path_name", StringComparison.InvariantCultureIgnoreCase))
												{
													serviceBinaryPath = s.Substring(s.IndexOf(':') + 1).Trim();
													logs.Info("serviceBinaryPath : " + serviceBinaryPath);
													logs.Info("CommandLine : " + System.Environment.CommandLine.Replace("\"", ""));
													if (System.Environment.CommandLine.Replace("\"", "")
															.Equals(serviceBinaryPath, StringComparison.InvariantCultureIgnoreCase))
														uargs.ServiceName = sc.ServiceName;
												}
											};
											pc.Execute(ProgressTraitment);
										}
									}
								}

								string p;

								const string updaterOriginalExeName = "update.exe";

								foreach (string d in patchsDirs)
									uargs.Patches.Add(d);

								// The updater bundled at the root of the extracted archive is
								// preferred; otherwise update.exe from the executable folder is
								// used.
								p = patchsDirs[0].TrimEnd(Path.DirectorySeparatorChar) +
										Path.DirectorySeparatorChar + updaterOriginalExeName;

								if (!File.Exists(p))
								{
									p = _ExePath + updaterOriginalExeName;
									logs.Debug(
											"Updater non trouvé dans l'archive à {0}, lancement depuis «{1}»",
											patchsDirs[0].TrimEnd(Path.DirectorySeparatorChar) +
											Path.DirectorySeparatorChar, _ExePath);
								}

								string updaterArgs = "";
								// On Unix the updater is run through mono, with the updater path
								// as mono's first argument.
								if (System.Environment.OSVersion.Platform == PlatformID.Unix)
								{
									updaterArgs = "\"" + p + "\" ";
									p = "mono";
								}

								string argsFile = uargs.SaveIntoArgsFile();

								if (PlanStop)
								{
									// Milliseconds are converted to whole seconds by integer
									// division, e.g. 2500 gives 2 and 500 gives 0, which is then
									// raised to 1.
									int waitTime = WaitTime / 1000; // convert temps en seconde
									if (waitTime <= 0)
										waitTime = 1;
									PlanifyClose(ProgressTraitment, waitTime);
								}
								else
								{
									// Without planning, clients are notified and this thread
									// blocks for WaitTime milliseconds before asking for the
									// close. A failed close is only logged, so the updater is
									// still launched.
									Notify(ProgressTraitment, "MSG", "CLOSE");
									Thread.Sleep(WaitTime);
									try
									{
										PlanifyClose(ProgressTraitment);
									}
									catch (Exception exc)
									{
										logs.Error(exc);
									}
								}
								// The updater process is started only after the close has been
								// requested. It runs without a shell or window, with arguments of
								// the form argfile "<path>".
								ProcessStartInfo psi = new ProcessStartInfo();
								psi.FileName = p;

								try
								{
									logs.Info("pré-Lancement «{0}»", "argfile \"" + argsFile + "\"");
									psi.Arguments = updaterArgs + "argfile \"" + argsFile + "\"";
								}
								catch (System.Exception argfileexc)
								{
									logs.Info("pré-Lancement «{0}»", argfileexc.ToString());
								}
								psi.UseShellExecute = false;
								psi.CreateNoWindow = true;
								logs.Info("pré-Lancement  «{0}»", p);
								Process.Start(psi);
								logs.Info("Lancement «{0}»", p);
								_RestartingForUpdate = true;
							}
						}
						catch (Exception exc)
						{
							throw new Exception(
									LoadPack.Translate("Erreur au lancement de la mise à jour !"), exc);
						}
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Reads DateWanted as a command. Null removes the queued update job. MaxValue only logs
		/// that the version is skipped and leaves the queue as it is. MinValue replaces the job
		/// with one due at DateTime.MinValue. Any other date replaces the job with one due at that
		/// date. Because Delete always comes before Enqueue, at most one job under this name is
		/// left. The pooled connection is returned in finally on every path.
		/// </summary>
		public override void PlanUpdate(ParamMajPolaris UpdateJob, ProgressTraitment Traitment)
		{
			var logs = Logs.CreateLogOperation("MAJ-POLARIS");
			DbConnection connexion = base.SqlPool.GetConnection(Traitment);
			string profilUtilisateur = "";
			try
			{
				ContexteReplicateur ctx = new ContexteReplicateur(Traitment, CreateEnvironment(), connexion);
				MetierProfil profiluser = MetierProfil.LoadFromProfil(ctx, UpdateJob.NoProfil, null, Licence, ParamsSet);
				// The label has the form 'name' (number), e.g. 'admin' (12).
				profilUtilisateur = "'" + profiluser.GetProfilUtilisateur() + "' (" + profiluser.GetNoProfil() + ")";
				if (profilUtilisateur == "") profilUtilisateur = UpdateJob.NoProfil;
				if (!UpdateJob.DateWanted.HasValue)
				{
					logs.Info("Planification de mise à jour supprimée par {0}", profilUtilisateur);
					QueuedWorker.Delete(ctx, "POLARIS_UPDATE_WORK");
					return;
				}
				if (UpdateJob.DateWanted == DateTime.MaxValue)
				{
					logs.Info("Mise à jour {0} ignorée par {1}", UpdateJob.VersionWanted, profilUtilisateur);
					return;
				}

				if (UpdateJob.DateWanted == DateTime.MinValue)
				{
					logs.Info("Installation de la mise à jour {0} déclenchée par {1}", UpdateJob.VersionWanted, profilUtilisateur);
					QueuedWorker.Delete(ctx, "POLARIS_UPDATE_WORK");
					QueuedWorker.Enqueue(ctx, new UpdatePolaris(UpdateJob.VersionWanted), DateTime.MinValue);
					return;
				}
				// DateWanted is treated as UTC only for the log message, which shows local time;
				// the job itself is queued with the unmodified value.
				DateTime dateplanifiee = DateTime.SpecifyKind(UpdateJob.DateWanted.Value, DateTimeKind.Utc);
				logs.Info("Planification de la mise à jour {0} pour le {1} par {2}", UpdateJob.VersionWanted, dateplanifiee.ToLocalTime().ToString("dd/MM/yyyy à HH:mm"), profilUtilisateur);
				QueuedWorker.Delete(ctx, "POLARIS_UPDATE_WORK");
				QueuedWorker.Enqueue(ctx, new UpdatePolaris(UpdateJob.VersionWanted), UpdateJob.DateWanted.Value);
			}
			finally { SqlPool.Delock(connexion); }
		}

		/// <summary>
		/// Returns false for an invalid name or a failed download. Returns true when the file is
		/// already in the update folder, when the download mutex cannot be taken within 5 seconds,
		/// or after a successful download followed by ACL preparation.
		/// </summary>
		public bool DownloadUpdate(ProgressTraitment tt, string FileToDownload)
		{
			if (!IsUpdateFileName(FileToDownload))
			{
				Logs.Warning(LoadPack.StringFormat(
						"Impossible de télécharger la mise à jour spécifiée : {0}",
						FileToDownload));
				return false;
			}

			ForceExistDossier(Config.ZonePath + UpdateDir);

			if (System.IO.File.Exists(Config.ZonePath + UpdateDir + Path.DirectorySeparatorChar + FileToDownload))
				return true;

			if (!tt.CancelableWaitOne(_UpdateDownloadMutex, 5000))
				return true;

			try
			{
				HttpClient wc = new HttpClient();
				if (Config.Proxy != null)
				{
					wc.Proxy = Config.Proxy.CreateProxyFromURL();
				}

				try
				{
					// The file name is URL-escaped into the "v" query parameter.
					wc.Download(tt, Utilitaires.GestionMiseAJour.DownloadURL + "?v=" + Uri.EscapeDataString(FileToDownload), Config.ZonePath + UpdateDir, true, 10);
					Utilitaires.GestionMiseAJour.PrepareACLForUpdate(Config.ZonePath + UpdateDir + Path.DirectorySeparatorChar + FileToDownload);
				}
				catch (Exception exc)
				{
					Logs.Warning(LoadPack.StringFormat(
							"Impossible de télécharger la mise à jour spécifiée : {0}",
							exc.Message));
					return false;
				}
			}
			finally
			{
				// This is reached only after the mutex was acquired; the earlier returns exit
				// before taking it.
				_UpdateDownloadMutex.ReleaseMutex();
			}

			return true;
		}

		/// <summary>
		/// Uses the same name check as DownloadUpdate, so the path it builds cannot leave the
		/// update folder.
		/// </summary>
		internal bool HaveUpdate(string FileName)
		{
			if (!IsUpdateFileName(FileName))
				return false;
			return System.IO.File.Exists(Config.ZonePath + UpdateDir + Path.DirectorySeparatorChar + FileName);
		}

		/// <summary>
		/// Accepts only a bare file name. It rejects null or empty, "." and "..", invalid file-name
		/// characters, and anything with a directory part: "sub/x.zip" fails because GetFileName
		/// returns "x.zip", which differs from the input.
		/// </summary>
		private static bool IsUpdateFileName(string name)
		{
			return !string.IsNullOrEmpty(name)
					&& name == Path.GetFileName(name)
					&& name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
					&& name != "." && name != "..";
		}

		/// <summary>
		/// The check runs on a new thread. It waits at most 5 seconds for the download mutex, takes
		/// the highest local "polaris_*.zip" as the current version, and asks the server for the
		/// next archive. The received file name is sent as a CHK_UPDTS notification. The mutex is
		/// released in finally, whatever the outcome.
		/// </summary>
		private void AutoDownloadUpdates(RepHeartBeat.RepHeartProc HeartProc)
		{
			Thread th = new Thread(delegate()
			{
				using (ProgressTraitment tt = CreateTraitment(StringAddons.ToLString("Vérification nouvelle version"), null))
				{
					if (!tt.CancelableWaitOne(_UpdateDownloadMutex, 5000))
						return;

					try
					{
						HttpClient wc = new HttpClient();

						if (Config.Proxy != null)
						{
							wc.Proxy = Config.Proxy.CreateProxyFromURL();
						}

						Version FileVersion = null;

						ForceExistDossier(Config.ZonePath + UpdateDir);
						List<string> files = new List<string>(
								Directory.GetFiles(Config.ZonePath + UpdateDir, "polaris_*.zip"));
						if (files.Count > 0)
						{
							// A natural sort orders numbers by value, so polaris_1.10 comes after
							// polaris_1.9 and the last entry is the highest version.
							files.Sort(NaturalComparer.Comp);
							FileVersion = Utilitaires.GestionMiseAJour.GetVersion(Path.GetFileName(files[files.Count - 1]));
						}

						try
						{
							// In testing mode the running product version is always reported along
							// with the testing flag. Otherwise the highest downloaded archive
							// version is reported, falling back to the running version when no
							// archive exists.
							string postdata = Utilitaires.GestionMiseAJour.NextURL + "?licence=" + Licence.LicenceID + "&pass=" + Licence.Passphrase;
							if (_TestingMode)
							{
								postdata += "&cur=" + LoadPack.ProductVersion.ToString(4);
								if (_TestingMode)
									postdata += "&testing=1";
								postdata += "&testing=1";
							}
							else if (FileVersion != null)
							{
								postdata += "&cur=" + FileVersion.ToString(4);
							}
							else
							{
								postdata += "&cur=" + LoadPack.ProductVersion.ToString(4);
							}
							var FilesToUpdate = wc.Download(CoreTraitment, postdata, Config.ZonePath + UpdateDir, true, 10);
							Notify(tt, "CHK_UPDTS", Path.GetFileName(FilesToUpdate));
						}
						catch (Exception exc)
						{
							// A 404 response is not logged. Any other HTTP status, a web error
							// without a response, or any other exception is logged as a warning.
							var wexc = exc as WebException;
							if (wexc != null)
							{
								var resp = wexc.Response as HttpWebResponse;
								if (resp != null)
								{
									if (resp.StatusCode != HttpStatusCode.NotFound)
									{
										Logs.Warning(wexc);
									}
								}
								else
									Logs.Warning(wexc);
							}
							else
								Logs.Warning(exc);
						}
					}
					catch
					{
					}
					finally
					{
						_UpdateDownloadMutex.ReleaseMutex();
					}
				}
			});
			th.Start();
		}

		public override ParamsSet ParamsSet { get { return _ParamsSet; } }

		public override bool IsTLR
		{
			get { return _config.IsMasterRep; }
		}

		public int NbConnexionsTA { get { return _NbConnexionsTA; } }
		public int NbConnexionsREP { get { return _NbConnexionsREP; } }
		
		/// <summary>
		/// Returns false, rather than throwing, when Synchronoton is null.
		/// </summary>
		public override bool Connected { get { return Synchronoton?.Connected == true; } }
		public bool AutoAcceptCertificateValidating { get { return Synchronoton.AutoValidCertificate; } set { Synchronoton.AutoValidCertificate = value; } }

		public bool Installed { get { return _Installed; } }
		public override bool TestingMode { get { return _TestingMode; } }
		public string RequirementError { get { return _RequirementError; } }
		public bool StartByAnUpdate
		{
			get { return _StartByUpdate; }
			set { _StartByUpdate = value; }
		}


		/// <summary>
		/// Returns true when there is no PID file tracker, or when the tracker found no leftover
		/// bad PID file.
		/// </summary>
		public bool PreviouslyCleanlyClosed { get { return _PIDFILE is null || !_PIDFILE.BadPidFileExisted; } }

		internal string RepStatus
		{
			get { return _CurrentServiceState.ToXml(); }
		}

		public bool IsReady { get { return _Ready; } }

		public WebService2.WebService WebService { get { return _IWebService; } }

		public HttpSessionsManager SessionsManager { get { return _SessionsManager; } }


		/// <summary>
		/// Each read builds a new WebAPI aimed at localhost on the standard listen port.
		/// </summary>
		public WebAPI FakeWebAPI
		{
			get
			{
				return new WebAPI("localhost", Config.StdListenPort, null);
			}
		}

		public TokensCollection LTokens => _LTokens;

		public string No_Magasin { get { return _No_Magasin; } }


		public bool RepFiltreMagasin
		{
			get { return _config.RemoteConfiguration.RepFiltreMagasin; }
		}

		/// <summary>
		/// The step is stored before the operation lock is changed. During the Connected and Push
		/// steps, every operation on Environment.NUR is blocked except on the thread that sets the
		/// value. Any other step lifts that block.
		/// </summary>
		public SyncBddStep SyncInProgress
		{
			get
			{
				return _SyncInProgress.Data;
			}
			set
			{
				_SyncInProgress.Data = value;
				switch (_SyncInProgress.Data)
				{
					case SyncBddStep.Connected:
					case SyncBddStep.PushExtracted:
					case SyncBddStep.PushFetch:
					case SyncBddStep.PushTradeFetched:
						Operation.BlockAllOpExceptThisThread(Environment.NUR, Thread.CurrentThread);
						break;
					default:
						Operation.DeblockAllOp(Environment.NUR);
						break;
				}
			}
		}
	}
}
