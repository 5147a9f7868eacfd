using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IDaemon;
using IOLicence;
using LoadResources;
using logger;
using NetworkLayer.Comm;
using RepClient;
using RepClient.Utilitaires;
using RepCommon;
using RepCommon.Constantes;
using RepCommon.Utilitaires;
using RepDaemon.Manager;
using RepDaemon.Threads;
using RepDaemon.Utilitaires;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon
{
	/// <summary>
	/// Members of the daemon that the other partial files use and that none declares: its
	/// folders and update archives, its sub-services, its state flags, the registration of its
	/// database triggers and periodic jobs, the session data of new links, and the reloads that
	/// the triggers and commands ask for.
	/// </summary>
	public sealed partial class RepDaemon : ReplicationDaemon, IServiceDaemon
	{
		#region Dossiers et mises à jour

		/// <summary>
		/// Folder of the configuration files (repdconf.xml): c:\etc\Rensaren\ where the service host
		/// looks for it under Windows, /etc/Rensaren/ elsewhere.
		/// </summary>
		public static string _ConfPath = System.Environment.OSVersion.Platform == PlatformID.Unix
			? "/etc/Rensaren/"
			: "c:\\etc\\Rensaren\\";

		/// <summary>
		/// Folder of the executables (the updater is looked for there); the static constructor
		/// takes it from the command line under Unix.
		/// </summary>
		public static string _ExePath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

		/// <summary>
		/// How the daemon runs (service or console), handed to the updater.
		/// </summary>
		public static UpdateParams.ExecutingMethod _ExecutingMethod = UpdateParams.ExecutingMethod.ConsoleApplication;

		/// <summary>
		/// Program that runs the daemon, handed to the updater so it can start it again.
		/// </summary>
		public static string _ExecutingFile = System.Reflection.Assembly.GetEntryAssembly()?.Location ?? "";

		/// <summary>
		/// Held while an update archive is downloaded or copied into place.
		/// </summary>
		public static readonly Mutex _UpdateDownloadMutex = new Mutex();

		/// <summary>
		/// Held while an update archive is installed.
		/// </summary>
		static readonly object _UpdateMutex = new object();

		/// <summary>
		/// Sub-folder of the zone where the update archives (named after their version, see
		/// GestionMiseAJour.GetVersion) are kept.
		/// </summary>
		internal const string UpdateDir = "updates";

		/// <summary>
		/// The update archives of the zone, with their version, oldest first.
		/// </summary>
		List<KeyValuePair<Version, string>> ListUpdateArchives()
		{
			var result = new List<KeyValuePair<Version, string>>();
			string dir = Config.ZonePath + UpdateDir;
			if (!Directory.Exists(dir))
				return result;
			foreach (var file in Directory.GetFiles(dir, "*.zip"))
			{
				var version = GestionMiseAJour.GetVersion(file);
				if (version != null)
					result.Add(new KeyValuePair<Version, string>(version, file));
			}
			result.Sort((a, b) => a.Key.CompareTo(b.Key));
			return result;
		}

		/// <summary>
		/// The newest update archive of the zone that is newer than the running version; "" when
		/// there is none.
		/// </summary>
		string GetUpdateArchive()
		{
			var newer = ListUpdateArchives().Where(a => a.Key > LoadPack.ProductVersion).ToList();
			return newer.Count > 0 ? newer[newer.Count - 1].Value : "";
		}

		/// <summary>
		/// The update archive of the running version (the one that clients of this service need);
		/// "" when the zone does not have it.
		/// </summary>
		public string GetCurrentArchive()
		{
			foreach (var archive in ListUpdateArchives())
				if (archive.Key == LoadPack.ProductVersion)
					return archive.Value;
			return string.Empty;
		}

		/// <summary>
		/// Deletes the update archives (and their .acl) older than the version.
		/// </summary>
		public void PurgesUpdates(ProgressTraitment tt, Version version)
		{
			using (tt.Doing("Purge des anciennes mises à jour"))
			{
				foreach (var archive in ListUpdateArchives())
				{
					if (archive.Key >= version)
						continue;
					try
					{
						File.Delete(archive.Value);
						if (File.Exists(archive.Value.ToLower() + ".acl"))
							File.Delete(archive.Value.ToLower() + ".acl");
						tt.Logs.Info("Mise à jour {0} supprimée", Path.GetFileName(archive.Value));
					}
					catch (Exception ex)
					{
						tt.Logs.Warning(ex, "Impossible de supprimer la mise à jour {0}", archive.Value);
					}
				}
			}
		}

		/// <summary>
		/// Installs the newest update archive of the zone newer than the running version, if any
		/// (MAJFile). True when the updater was launched: the service then stops.
		/// </summary>
		public bool InstallUpdates(ProgressTraitment tt, int WaitTime, bool PlanStop)
		{
			string archive = GetUpdateArchive();
			if (archive == "")
				return false;
			return MAJFile(tt, tt.Logs, archive, PlanStop, WaitTime);
		}

		public bool InstallUpdates(ContexteReplicateur ctx, int WaitTime, bool PlanStop)
		{
			return InstallUpdates(ctx.ProgressTraitment, WaitTime, PlanStop);
		}

		/// <summary>
		/// Asks the update server for a release newer than the running one and its description;
		/// with download, fetches its archive into the zone. Null when there is none.
		/// </summary>
		public PolarisUpdatesDescriptions SearchUpdates(ProgressTraitment tt, bool download)
		{
			using (tt.Doing("Recherche de mises à jour"))
			{
				var grabber = new UpdateGrabber(tt, tt.Logs, Licence);
				string file = grabber.CheckUpdate(Config.Proxy);
				if (string.IsNullOrEmpty(file))
					return null;
				var descriptions = grabber.GetUpdateInfo(Config.Proxy, Config, file);
				if (download)
					grabber.GetFile(Config.Proxy, Config, file);
				return descriptions;
			}
		}

		/// <summary>
		/// Creates the folder (and its parents) when it does not exist.
		/// </summary>
		internal static void ForceExistDossier(string path)
		{
			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);
		}

		/// <summary>
		/// A path for a temporary file in the zone's xfers folder, unique, not created.
		/// </summary>
		public override string GetNewTmpFilename()
		{
			if (string.IsNullOrEmpty(Config.ZonePath))
				return base.GetNewTmpFilename();
			string dir = Config.ZonePath + "xfers";
			ForceExistDossier(dir);
			return Path.Combine(dir, "tmp-" + Guid.NewGuid().ToString("N") + ".tmp");
		}

		/// <summary>
		/// Closes the service at once (after the closing notice), as PlanifyClose(tt, 0).
		/// </summary>
		public void PlanifyClose(ProgressTraitment PlanifyTraitment)
		{
			PlanifyClose(PlanifyTraitment, 0);
		}

		/// <summary>
		/// Set when the updater was launched: the coming stop is a restart for the update.
		/// </summary>
		bool _RestartingForUpdate;

		/// <summary>
		/// The service was started by the updater.
		/// </summary>
		bool _StartByUpdate;

		#endregion

		#region Sous-services et état

		/// <summary>
		/// Process id file of the zone (a stale one tells of an unclean previous stop).
		/// </summary>
		PidFile _PIDFILE;

		/// <summary>
		/// Embedded web server (HTTP, HTTPS and the binary protocol on the same ports).
		/// </summary>
		WebService2.WebService _IWebService;

		/// <summary>
		/// Answers the LAN discovery of services.
		/// </summary>
		NewAnnouncer _Announcer;

		/// <summary>
		/// Scheduler of the periodic jobs (HeartProcsConfigure).
		/// </summary>
		public RepHeartBeat Heart;

		/// <summary>
		/// Runs the deferred operations.
		/// </summary>
		public RepDelayedExecute Doenoton;

		/// <summary>
		/// Runs the tasks of the crontab table.
		/// </summary>
		public RepCronTab CronTabExe;

		/// <summary>
		/// Runs the queued works (internalqueuedworks).
		/// </summary>
		public RepQueuedWorker QueuedWorker;

		/// <summary>
		/// Replication with the parent service.
		/// </summary>
		public RepSynchro Synchronoton;

		/// <summary>
		/// Link with the manager server; null until the sub-services start (licence installed).
		/// </summary>
		public ManagerLink ManagerLink;

		/// <summary>
		/// Signals usage to the licence server (MagLicenceExchanger), created at its first use.
		/// </summary>
		MagLicenceExchanger _LicenceExchanger;

		/// <summary>
		/// Step of the emergency base synchronisation, kept on disk (InitPersistentData).
		/// </summary>
		PersistentData<SyncBddStep> _SyncInProgress;

		/// <summary>
		/// The first connection has loaded the base: logins may proceed.
		/// </summary>
		bool _Ready;

		/// <summary>
		/// A "testing" file in the zone: the update server gives testing releases.
		/// </summary>
		bool _TestingMode;

		/// <summary>
		/// Why the machine does not meet the requirements (disk, PostgreSQL version...); null if it
		/// does.
		/// </summary>
		string _RequirementError;

		/// <summary>
		/// Isolation mode (no replication with the parent), marked by a file in the zone.
		/// </summary>
		bool _IsolationMode;

		/// <summary>
		/// School mode of the tills, marked by a file in the zone.
		/// </summary>
		bool _ModeEcoleCaisse;

		/// <summary>
		/// Step of the general resynchronisation.
		/// </summary>
		ResyncSteps _ResyncStep = ResyncSteps.None;

		/// <summary>
		/// A change of rep_sync asks the general resynchronisation to go on (see HeartProcsConfigure).
		/// </summary>
		bool _NeedHandleGeneralResync;

		/// <summary>
		/// Set by the install command: the first connection stamps the NUR on the base.
		/// </summary>
		internal bool _NewInstallation;

		/// <summary>
		/// Users (TA) logged in with a token, under _NbConnexionsTAMutex.
		/// </summary>
		internal int _NbConnexionsTA;

		/// <summary>
		/// Replication services logged in, under _NbConnexionsTAMutex.
		/// </summary>
		internal int _NbConnexionsREP;

		/// <summary>
		/// Database dumps in progress (logins as admin wait for them).
		/// </summary>
		internal int _NbDatabaseDumpInProgress;

		/// <summary>
		/// Thread of the planned close (PlanifyClose); null when none is planned.
		/// </summary>
		Thread _PlanifiedClosingThread;

		/// <summary>
		/// Delay in seconds of the planned close.
		/// </summary>
		int _PlanifiedCloseTime;

		/// <summary>
		/// Date given by the parent in rep_replicateur.do_rcv_mark, written back as rcv_mark_all
		/// once the replication has caught up (RepSynchro).
		/// </summary>
		internal string _RepMarkDate;

		/// <summary>
		/// Treatment of the photo repair in progress; null when none runs.
		/// </summary>
		public ProgressTraitment RepairingPhotoTraitment { get; private set; }

		/// <summary>
		/// Local resynchronisation: stop the service once the remaining operations are sent to the
		/// parent.
		/// </summary>
		public bool StopAfterReliquatSended { get; set; }

		/// <summary>
		/// The service is in isolation mode.
		/// </summary>
		public bool IsIsolated
		{
			get { return _IsolationMode; }
		}

		/// <summary>
		/// The service runs on a BELLEVIO installation (the licence names that specific); some
		/// upgrade steps only run there.
		/// </summary>
		public bool IsBELLEVIO
		{
			get { return Licence.ContainsAllSpecifics("bellevio"); }
		}

		/// <summary>
		/// The tills are in school mode.
		/// </summary>
		public bool ModeEcoleCaisse
		{
			get { return _ModeEcoleCaisse; }
		}

		/// <summary>
		/// Time since the service started.
		/// </summary>
		public TimeSpan OnlineTime
		{
			get { return DateTime.Now - OnlineSince; }
		}

		/// <summary>
		/// Links open on the binary protocol.
		/// </summary>
		public int NbBusySlots
		{
			get { return Slots.Length; }
		}

		/// <summary>
		/// Operations received per second (front offices, children and parent).
		/// </summary>
		public double NbOperationsSecond
		{
			get { return RepStats.NbOpReceivedFromTA.QtyPerSecond + RepStats.NbOpReceivedFromChilds.QtyPerSecond + RepStats.NbOpReceivedFromParent.QtyPerSecond; }
		}

		/// <summary>
		/// Highest operation number recorded by this service (its NUR); 0 before the base is read.
		/// </summary>
		public ulong CurrentOPID
		{
			get
			{
				var map = LocalReplicationMap;
				return map == null ? 0 : map.GetMaxIDForNUR(Environment.NUR);
			}
		}

		/// <summary>
		/// Operations held back in transactions that are not committed yet.
		/// </summary>
		public int GetLockedOAs()
		{
			return Operation.PendingTransactionsCount;
		}

		/// <summary>
		/// Limits the operations sent at the same time (MaxConcurrentOperationsDispatch).
		/// </summary>
		public Semaphore GetDispatchBlocker()
		{
			return _DispatchOpMaxBlocker;
		}

		/// <summary>
		/// The NURs of the replication schema, with the store each serves (ReloadNURs).
		/// </summary>
		public List<NUR> NURsList
		{
			get { return _NURsList; }
		}

		/// <summary>
		/// The links of replication services logged in under this NUR; null when there is none.
		/// </summary>
		public VNWSlot[] IsNURConnected(int nur)
		{
			var slots = Slots.Where(s => s != null && s.Online && s.ContextData is RepSessionData data
				&& data.bIsLoggued && data.Service != null && data.Service.RemoteNUR == nur).ToArray();
			return slots.Length > 0 ? slots : null;
		}

		/// <summary>
		/// Protocol options of a link: version, compression, encryption.
		/// </summary>
		public string GetOptions(VNWSlot slot)
		{
			var caps = slot.EndPointCaps;
			if (caps == null)
				return "";
			return string.Format("v{0} zip:{1} crypt:{2}", caps.ProtocolVersion, caps.SupportZipping, caps.CryptingMethod);
		}

		#endregion

		#region Sessions

		/// <summary>
		/// Every new link gets its session data.
		/// </summary>
		void RepDaemon_CreationContext(VNWDaemon Daemon, VNWSlot Slot)
		{
			Slot.ContextData = new RepSessionData();
		}

		protected override SessionType GetSessionType(VNWSlot slot)
		{
			var data = slot.ContextData as RepSessionData;
			return data == null ? SessionType.NOK : data.SessionMode;
		}

		protected override string GetSessionUser(VNWSlot slot)
		{
			var data = slot.ContextData as RepSessionData;
			return data == null ? "" : data.SessionName;
		}

		/// <summary>
		/// Releases what the link holds in the print queues.
		/// </summary>
		void PurgeFileImpression(ProgressTraitment tt, VNWSlot slot)
		{
			var data = slot.ContextData as RepSessionData;
			if (data?.WebSession == null)
				return;
			int nb = PrintQueue.PurgeSession(data.WebSession.ID);
			if (nb > 0)
				tt.Logs.Debug("{0} ticket(s) d'impression libéré(s) pour {1}", nb, slot);
		}

		/// <summary>
		/// Sales kept in memory by the service are dropped at stop. The service keeps none (the
		/// sales are written to the base as they come), so nothing is to drop.
		/// </summary>
		Task SuppressionVenteMemoireAll(ULog logs)
		{
			return Task.CompletedTask;
		}

		/// <summary>
		/// Broadcasts the state of the service (REPSTAT) to the open links.
		/// </summary>
		public void Announce(ProgressTraitment tt)
		{
			Notify(tt, "REPSTAT", _CurrentServiceState.ToXml());
		}

		/// <summary>
		/// Signals the use of the licence to the licence server.
		/// </summary>
		public void SignalUsing(ProgressTraitment tt)
		{
			if (_LicenceExchanger == null)
				_LicenceExchanger = new MagLicenceExchanger(this, ParamsSet);
			_LicenceExchanger.SignalUsing(tt, ref _AutoCorrection);
		}

		#endregion

		#region Déclencheurs de la base

		/// <summary>
		/// Registers the handlers of the changes of the base (RepDaemon.DbTriggers.cs and below).
		/// </summary>
		void InstallTriggers()
		{
			RegisterDbTrigger(OnDbTriggerEvent, "photo", "piece_jointe_data", "imessageprofil", "imessage",
				"params_base", "params_magasin", "params_profil", "userguid");
			RegisterDbTrigger(NotifyTablesChanged);
			RegisterDbTrigger(NotifyInterceptedTables);
			RegisterTableTrigger("rep_replicateur", OnRepReplicateurTrigger);
			RegisterTableTrigger("rep_token", OnTokensTrigger);
			RegisterTableTrigger("modele", OnModeleTrigger);
			RegisterTableTrigger("critmod", OnCritModTrigger);
			RegisterTableTrigger("crontab", OnCrontabTrigger);
			RegisterTableTrigger("rep_wanted_token", OnWantedTokenTrigger);
			RegisterTableTrigger("rep_sync", OnRepSyncTrigger);
			RegisterTableTrigger("definitions", OnDefinitionsTrigger);
		}

		/// <summary>
		/// Links that asked (command intercept) for the TBL_CHANGED notice of a table.
		/// </summary>
		readonly Dictionary<string, List<VNWSlot>> _NoticesTriggers = new Dictionary<string, List<VNWSlot>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// The link gets the notice TBL_CHANGED (data: the table) when the table changes.
		/// </summary>
		public void NoticesTriggersAdd(string table, VNWSlot slot)
		{
			lock (_NoticesTriggers)
			{
				List<VNWSlot> slots;
				if (!_NoticesTriggers.TryGetValue(table, out slots))
					_NoticesTriggers[table] = slots = new List<VNWSlot>();
				if (!slots.Contains(slot))
					slots.Add(slot);
			}
		}

		/// <summary>
		/// The link no longer gets the notice of the table.
		/// </summary>
		public void NoticesTriggersRemove(string table, VNWSlot slot)
		{
			lock (_NoticesTriggers)
			{
				List<VNWSlot> slots;
				if (_NoticesTriggers.TryGetValue(table, out slots))
				{
					slots.Remove(slot);
					if (slots.Count == 0)
						_NoticesTriggers.Remove(table);
				}
			}
		}

		/// <summary>
		/// Sends TBL_CHANGED to the links that intercept a changed table (those closed meanwhile
		/// are forgotten).
		/// </summary>
		void NotifyInterceptedTables(DbTriggerEventArgs args)
		{
			var notices = new List<KeyValuePair<VNWSlot, string>>();
			lock (_NoticesTriggers)
			{
				foreach (string table in args.Tables)
				{
					List<VNWSlot> slots;
					if (!_NoticesTriggers.TryGetValue(table, out slots))
						continue;
					slots.RemoveAll(s => !s.Online);
					foreach (var slot in slots)
						notices.Add(new KeyValuePair<VNWSlot, string>(slot, table));
				}
			}
			foreach (var notice in notices)
				notice.Key.PlanPacket(args.Context.ProgressTraitment, VNWPacket.BuildNotice("TBL_CHANGED", notice.Value));
		}

		/// <summary>
		/// The scheduled tasks changed: the scheduler reloads them.
		/// </summary>
		void OnCrontabTrigger(TableTriggerEventArgs args)
		{
			CronTabExe?.InvalidateCronTab();
		}

		/// <summary>
		/// Another service asks for tokens: the free ones are handed over.
		/// </summary>
		void OnWantedTokenTrigger(TableTriggerEventArgs args)
		{
			RunPendingTokensTransferts();
		}

		/// <summary>
		/// A service changed its step of the general resynchronisation: the resynchronisation goes
		/// on.
		/// </summary>
		void OnRepSyncTrigger(TableTriggerEventArgs args)
		{
			_GeneralResyncHandler();
		}

		/// <summary>
		/// The custom definitions (reports, charts) changed: the service sessions reload them.
		/// </summary>
		void OnDefinitionsTrigger(TableTriggerEventArgs args)
		{
			Notify(args.Context.ProgressTraitment, "DEFINTIONS_CHANGED", "DEFINITIONS", SessionType.Daemon);
		}

		#endregion

		#region Tâches périodiques

		/// <summary>
		/// Registers the periodic jobs of the service. Those that use the base run only once the
		/// licence is installed (the base is not opened before).
		/// </summary>
		void HeartProcsConfigure()
		{
			Heart.AddCheck(3600, "Mise à jour des commandes et mouvements à date de valeur", h =>
			{
				if (Installed)
					MajBL(h);
			});
			Heart.AddCheck(6 * 3600, "Téléchargement des mises à jour", h =>
			{
				if (Installed && IsTLR && Config.RemoteConfiguration.AutoUpdate)
					AutoDownloadUpdates(h);
			});
			Heart.AddCheck(24 * 3600, "Archivage des journaux", h => CompactLogFilesAsync(h.Traitment));
			Heart.AddCheck(24 * 3600, "Envoi des archives fiscales", h =>
			{
				if (Installed)
					SyncArchivesFiscales();
			});
			Heart.AddCheck(3600, "Réparation des photos", async h =>
			{
				if (Installed)
					await RepairPhotos(h.Traitment).ConfigureAwait(false);
			});
			Heart.AddCheck(10, "Resynchronisation générale", h =>
			{
				if (!_NeedHandleGeneralResync)
					return;
				_NeedHandleGeneralResync = false;
				ExecuteGeneralResync();
			});
		}

		/// <summary>
		/// Downloads the photos that the mirroring parameters ask for (RepairPhotos), at the start
		/// of the sub-services.
		/// </summary>
		async Task DoPhotoMirroringAsync(ProgressTraitment tt)
		{
			await RepairPhotos(tt).ConfigureAwait(false);
		}

		/// <summary>
		/// After a restore, the photo files may not match the base any more: the repair is planned
		/// for every photo, in the size of the local parameters, and started.
		/// </summary>
		internal void PlanPhotoRepair(ContexteReplicateur ctx)
		{
			var data = new PersistentData<string>(this, "mirroring-photo", null, false);
			var ps = string.IsNullOrEmpty(data.Data) ? new PhotoMirroringParams() : SerializableXml<PhotoMirroringParams>.LoadFromXMLWithError(data.Data);
			data.Data = ps.ToXml();
			data.Flush();
			ctx.Logs.Info("Réparation des photos planifiée");
			BackgroundTaskRun(RepairPhotos);
		}

		#endregion

		#region Rechargements

		/// <summary>
		/// Reloads the parameters: the general ones and those of every session (profile null), or
		/// only those of the sessions of this profile.
		/// </summary>
		internal void _ReloadRepParams(ContexteMetier ctx, string profile = null)
		{
			using (ctx.Doing("Rechargement des paramètres"))
			{
				if (profile == null)
					CurrentGlobalParams = norroZo.Parametre.MetierParametre.GetCacheParameters(ctx);
				foreach (var slot in Slots)
				{
					var data = slot?.ContextData as RepSessionData;
					if (data == null || !slot.Online)
						continue;
					if (profile != null && (data.TA == null || data.TA.NoProfil != profile))
						continue;
					try
					{
						data.LoadUsersEnv(ctx, slot);
					}
					catch (Exception ex)
					{
						ctx.Logs.Warning(ex, "Rechargement des paramètres de {0} impossible", slot);
					}
				}
			}
		}

		/// <summary>
		/// Reloads the rights of the users logged in (their profiles or groups changed); those
		/// whose profile is gone or quarantined are disconnected.
		/// </summary>
		internal void ReloadAllUserRights(ContexteMetier ctx)
		{
			using (ctx.Doing("Rechargement des droits des utilisateurs"))
			{
				var profiles = new HashSet<string>(ctx.SqlList<string>("SELECT no_profil::VARCHAR FROM profil WHERE quarantaine = 0"));
				var toKick = new List<VNWSlot>();
				foreach (var slot in Slots)
				{
					var data = slot?.ContextData as RepSessionData;
					if (data?.TA == null || !slot.Online || data.TA.NoProfil == "")
						continue;
					if (!profiles.Contains(data.TA.NoProfil))
					{
						toKick.Add(slot);
						continue;
					}
					data.LoadUsersEnv(ctx, slot);
				}
				KickSlots(ctx.ProgressTraitment, RepClient.Constantes.RepBrokeReason.UserRestrained, toKick);
			}
		}

		/// <summary>
		/// Reloads the list of the NURs of the schema (the replicators that have one), with the
		/// store each serves.
		/// </summary>
		internal async Task ReloadNURs(ContexteMetier ctx)
		{
			var list = new List<NUR>();
			await ctx.SqlForEachAsync("SELECT r.bddnur, COALESCE(m.code_magasin || ' - ' || m.nom, r.url) FROM rep_replicateur AS r LEFT JOIN magasin AS m ON (m.no_magasin = r.no_magasin) WHERE r.bddnur IS NOT NULL ORDER BY r.bddnur", r =>
			{
				list.Add(new NUR { Id = Convert.ToInt32(r.GetValue(0)), Name = r.IsDBNull(1) ? "" : r.GetValue(1).ToString() });
			}).ConfigureAwait(false);
			_NURsList = list;
		}

		/// <summary>
		/// Fills the segmentation cache of the replication: the stores each child service receives
		/// (ReplicationFiltersConfig), for the links of the children logged in.
		/// </summary>
		void PrepareSegmentationCache(ContexteReplicateur ctx)
		{
			using (ctx.Doing("Calcul de la segmentation de la réplication"))
			{
				foreach (var slot in Slots)
				{
					var data = slot?.ContextData as RepSessionData;
					if (data?.Service == null || data.Service.NoInterne == "")
						continue;
					var filter = new RepGestionBase.Replication.Utilities.ReplicationFiltersConfig();
					filter.Load(ctx, data.Service.NoInterne);
					data.Service.SendSupplier.RepPartArgs = filter;
				}
			}
		}

		/// <summary>
		/// Creates the counters (maxtable) of the tables that have none yet, from their highest
		/// number for this NUR, so that the first records of the day do not have to look for it.
		/// </summary>
		async Task PreloadNoMaximums(ContexteReplicateur ctx)
		{
			using (ctx.Doing("Préchargement des maximums"))
			{
				var known = new HashSet<string>(await ctx.SqlListAsync<string>("SELECT nomtable FROM maxtable").ConfigureAwait(false));
				foreach (InfoTable table in SqlPool.BaseSchema)
				{
					ctx.ProgressTraitment.CancelCheck();
					if (table.TypeTable != TypeTable.TABLE || known.Contains(table.Table) || table.Champs.ReturnPos("no_" + table.Table) < 0)
						continue;
					await Task.Run(() => SeedCounter(ctx, table.Table, "no_" + table.Table)).ConfigureAwait(false);
				}
			}
		}

		/// <summary>
		/// Creates the counter of a table from its highest number for this NUR (nothing when it
		/// exists). The table and column come from the schema of the base.
		/// </summary>
		void SeedCounter(ContexteReplicateur ctx, string counter, string column)
		{
			ctx.SqlExecute("INSERT INTO maxtable (nomtable, max_no_interne) SELECT {0}, (COALESCE(MAX(" + column + " >> " + ConstId.BITSSHIFT + "), 0) << " + ConstId.BITSSHIFT + ") + {1} FROM " + counter
				+ " WHERE " + column + " & " + ConstId.IDNUMMASK + " = {1} ON CONFLICT (nomtable) DO NOTHING", counter, (long)Environment.NUR);
		}

		/// <summary>
		/// Puts the counter of the operation numbers (maxtable «operations») at least at the
		/// highest operation of this NUR (after a restore it may be behind).
		/// </summary>
		void ReInitializeOPIDCache(ProgressTraitment tt, DbConnection conn)
		{
			using (var ctx = new ContexteReplicateur(tt, CreateEnvironment(), conn))
				RealignCounter(ctx, "operations", "op_id");
		}

		/// <summary>
		/// Puts the counter of every table at least at the highest number of this NUR.
		/// </summary>
		void ReInitializePKIDCache(ProgressTraitment tt, DbConnection conn)
		{
			using (var ctx = new ContexteReplicateur(tt, CreateEnvironment(), conn))
				foreach (var counter in ctx.SqlList<string>("SELECT nomtable FROM maxtable WHERE nomtable <> 'operations'"))
				{
					var table = SqlPool.BaseSchema.ReturnObjectIfExists(counter);
					if (table != null && table.TypeTable == TypeTable.TABLE && table.Champs.ReturnPos("no_" + counter) >= 0)
						RealignCounter(ctx, counter, "no_" + counter);
				}
		}

		/// <summary>
		/// Raises the counter of a table to its highest number for this NUR. The table and column
		/// come from the schema of the base.
		/// </summary>
		void RealignCounter(ContexteReplicateur ctx, string counter, string column)
		{
			string highest = "(SELECT (COALESCE(MAX(" + column + " >> " + ConstId.BITSSHIFT + "), 0) << " + ConstId.BITSSHIFT + ") + {1} FROM " + counter
				+ " WHERE " + column + " & " + ConstId.IDNUMMASK + " = {1})";
			ctx.SqlExecute("UPDATE maxtable SET max_no_interne = " + highest + " WHERE nomtable = {0} AND max_no_interne < " + highest, counter, (long)Environment.NUR);
		}

		/// <summary>
		/// Puts the sequence of the arrival orders (op_oa_seq) after the highest order recorded.
		/// </summary>
		void ReInitializeOACache(ProgressTraitment tt, DbConnection conn)
		{
			using (var ctx = new ContexteReplicateur(tt, CreateEnvironment(), conn))
				ctx.SqlExecute("SELECT setval('op_oa_seq', GREATEST((SELECT COALESCE(MAX(oa), 0) FROM operations), (SELECT last_value FROM op_oa_seq), 1))");
		}

		#endregion

		#region File des opérations

		RepDbStats _QueueStats;

		/// <summary>
		/// Counts the operations waiting in the queue (and in error) and the size of the base, in
		/// the background; PeekQueueStats gives the last count.
		/// </summary>
		internal void RefreshQueueStats()
		{
			if (!Installed)
				return;
			BackgroundTaskRun(async ctx =>
			{
				var stats = new RepDbStats();
				await ctx.SqlForEachAsync("SELECT COUNT(*), COALESCE(SUM(opsize), 0), COALESCE(SUM(CASE WHEN (flag & {0}) > 0 THEN 1 ELSE 0 END), 0) FROM operations", r =>
				{
					stats.OpQueue.Nb = Convert.ToInt32(r.GetValue(0));
					stats.OpQueue.Size = Convert.ToInt64(r.GetValue(1));
					stats.OpQueue.NbErr = Convert.ToInt32(r.GetValue(2));
				}, (int)OperationFlag.OF_ERROR).ConfigureAwait(false);
				stats.DBSize = await ctx.SqlGetAsync<long>("SELECT pg_database_size(current_database())").ConfigureAwait(false);
				_QueueStats = stats;
			});
		}

		/// <summary>
		/// The last count of the queue (RefreshQueueStats); null before the first.
		/// </summary>
		public RepDbStats PeekQueueStats()
		{
			return _QueueStats;
		}

		/// <summary>
		/// New operations were recorded: the senders (to the parent and to the children logged in)
		/// look for them again.
		/// </summary>
		public void InvalidateQueue()
		{
			foreach (RepPriorities priority in Enum.GetValues(typeof(RepPriorities)).Cast<RepPriorities>().Distinct())
			{
				Synchronoton?.SignalNewOperations(priority);
				foreach (var slot in Slots)
					if (slot?.ContextData is RepSessionData data && data.Service != null)
						data.Service.SendSupplier.SignalNewOperation(priority);
			}
		}

		/// <summary>
		/// Operations applied and the time spent applying them (milliseconds).
		/// </summary>
		public readonly NetworkLayer.Stats.NWStatsQtySize ReplicationCharge = new NetworkLayer.Stats.NWStatsQtySize();

		/// <summary>
		/// Time spent applying a received operation, kept in ReplicationCharge.
		/// </summary>
		public void RetainReplicationCharge(ProgressTraitment tt, TimeSpan duration)
		{
			ReplicationCharge.Collect(1, (long)duration.TotalMilliseconds);
		}

		#endregion

		#region Réplication

		/// <summary>
		/// Changes the actions of a replicator (rep_replicateur.action, this service by default):
		/// the actions of mask are cleared, then those of values are set (values: mask when not
		/// given).
		/// </summary>
		public void SignalRepActions(ProgressTraitment tt, DbConnection conn, RepActions mask, RepActions? values = null, string noReplicateur = null)
		{
			noReplicateur = noReplicateur ?? Env.NoReplicateur;
			if (string.IsNullOrEmpty(noReplicateur))
				return;
			using (var ctx = new ContexteReplicateur(tt, CreateEnvironment(), conn))
			{
				int current = ctx.SqlGet<int>("SELECT action FROM rep_replicateur WHERE no_rep_replicateur = {0}", Convert.ToInt64(noReplicateur));
				int action = (current & ~(int)mask) | (int)(values ?? mask);
				if (action == current)
					return;
				new Operation(new RepJob(new InstructionUpdate("rep_replicateur", new Field("action", action), noReplicateur)))
				{
					Priority = RepPriorities.High
				}.TraitementOperation(ctx);
			}
		}

		/// <summary>
		/// Asks the schema to mark when the replication of this service has caught up: the date is
		/// set in do_rcv_mark, and written back in rcv_mark_all once the operations up to it are
		/// received.
		/// </summary>
		public void MarkReplicationStatus(ProgressTraitment tt, DbConnection conn)
		{
			string noReplicateur = Env.NoReplicateur;
			if (string.IsNullOrEmpty(noReplicateur))
				return;
			using (var ctx = new ContexteReplicateur(tt, CreateEnvironment(), conn))
				new Operation(new RepJob(new InstructionUpdate("rep_replicateur", new Field("do_rcv_mark", StringSQL.FormatSQLDateTime(DateTime.Now)), noReplicateur)))
				{
					Priority = RepPriorities.Low
				}.TraitementOperation(ctx);
		}

		/// <summary>
		/// Repairs the replication of this service (asked by the parent): the operations in error
		/// are replayed and the local replication map is rebuilt. In the background when asked.
		/// </summary>
		public void RepairRep(ProgressTraitment tt, bool inBackground)
		{
			if (inBackground)
			{
				BackgroundTaskRun(async ctx => await Task.Run(() => RepairRep(ctx.ProgressTraitment, false)).ConfigureAwait(false));
				return;
			}
			lock (_RepairThreadMutex)
			{
				using (tt.LogDoing("Réparation de la réplication"))
				{
					var conn = SqlPool.GetConnection(tt);
					try
					{
						var result = new System.Text.StringBuilder();
						TachesCron.RepostOperations.RepostAllOperations(tt, CreateEnvironment(), conn, result);
						using (var ctx = new ContexteReplicateur(tt, CreateEnvironment(), conn))
							LocalReplicationMap = RepGestionBase.Replication.Utilities.RepMap.BuildFromBase(ctx);
						if (result.Length > 0)
							tt.Logs.Info("{0}", result.ToString());
					}
					finally
					{
						SqlPool.Delock(conn);
					}
				}
			}
		}

		/// <summary>
		/// Attachments of messages that every profile has put in the trash (or deleted) are
		/// deleted with their data.
		/// </summary>
		void cleanAttachments(ContexteReplicateur ctx)
		{
			using (ctx.Doing("Nettoyage des pièces jointes"))
			{
				var orphans = ctx.SqlList<long>("SELECT pj.no_piece_jointe FROM piece_jointe AS pj "
					+ "WHERE EXISTS (SELECT 1 FROM piece_jointe_imessage AS pji WHERE pji.no_piece_jointe = pj.no_piece_jointe) "
					+ "AND NOT EXISTS (SELECT 1 FROM piece_jointe_imessage AS pji JOIN imessageprofil AS ip ON (ip.no_imessage = pji.no_imessage) "
					+ "WHERE pji.no_piece_jointe = pj.no_piece_jointe AND ip.directory <> {0})",
					norroZo.IMail.MetierMsg.DirectoryTRASH);
				if (orphans.Count == 0)
					return;
				var ins = new Instructions();
				foreach (var no in orphans)
				{
					ins.Add(new InstructionDeleteWithCondition("piece_jointe_imessage", "no_piece_jointe = " + no, false));
					ins.Add(new InstructionDeleteWithCondition("piece_jointe_data", "no_piece_jointe = " + no, false));
					ins.Add(new InstructionDelete("piece_jointe", no.ToString()));
				}
				ctx.SendToReplicateur(ins, RepPriorities.Slow);
				ctx.Logs.Info("{0} pièce(s) jointe(s) supprimée(s)", orphans.Count);
			}
		}

		/// <summary>
		/// Maintenance of the base: statistics and space of the tables (VACUUM ANALYZE) and, when
		/// asked, the cleaning of the replication and of the old messages (SignalAndCleanMap).
		/// </summary>
		public async Task DoBddMaintenanceAsync(ContexteReplicateur ctx, bool vacuumAnalyze, bool cleanReplication)
		{
			if (vacuumAnalyze)
				using (ctx.LogDoing("Analyse et nettoyage des tables"))
					await Task.Run(() => ctx.SqlExecute("VACUUM ANALYZE")).ConfigureAwait(false);
			if (cleanReplication)
				await Task.Run(() => SignalAndCleanMap(ctx)).ConfigureAwait(false);
		}

		#endregion
	}
}
