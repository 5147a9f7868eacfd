/*
 * Builds and wires the replication daemon. The constructor runs in a set order: it names the
 * thread and initializes caches and audit, sets up metrics, loads plugins, and hooks the SQL pool
 * events. It then creates the helper workers and registers the short command set, so `_config` is
 * assigned before metrics read it. Other members find PostgreSQL client tools and write the chosen
 * path back to the shared XML configuration file. They also rebuild the child replicator map from
 * `rep_replicateur` and kick sessions that are no longer authorized. The remaining fields are
 * counters, caches and the locks that guard them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using System.Text;
using System.Diagnostics;
using logger;
using LoadResources;
using PlugIns;

using IDaemon;
using NetworkLayer.Comm;
using EmbeddedHttpServer;
using EmbeddedHttpServer.Utils;
using RepGestionBase;
using RepClient;
using RepClient.Api;
using RepClient.RepMessaging;

using TemplateObjet;
using TemplateObjet.API;
using RepDaemon.Cmds;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Data.Common;
using System.Reflection;
using RepGestionSQL;

namespace RepDaemon {

    public sealed partial class RepDaemon : ReplicationDaemon, IServiceDaemon {

        #region Variables

        /// <summary>
        /// Starts with default values. The metrics callback reads `ParamsAllowUsingMetrics` from
        /// whatever instance this field holds at call time, so replacing it later changes whether
        /// optional metrics are collected.
        /// </summary>
        private TemplateObjet.ParamsControl.IParamsValues _GeneralRepDaemonParams = new Parametre.DefaultParamsValues();
        /// <summary>
        /// Field initializers run before the constructor body, so this set already exists when it
        /// is handed to the plugin manager ahead of `InitPlugins`.
        /// </summary>
        private readonly TemplateObjet.ParamsControl.ParamsSet _ParamsSet = new TemplateObjet.ParamsControl.ParamsSet(null);

        private List<NUR> _NURsList = new List<NUR>();

        public global::RepDaemon.Impression.PrintQueueManager PrintQueue { get; } = new global::RepDaemon.Impression.PrintQueueManager();

        /// <summary>
        /// The constructor adds only this array to `Queries`: greeting, options, the three exit
        /// commands, install and abort.
        /// </summary>
        private IVNWQuery[] SupportedForUkwQueries = new IVNWQuery[] {
            new CmdHELLO(),
            new CmdOPTIONS(),
            new CmdQUIT(),
            new CmdEXIT(),
            new CmdBYE(),
            new CmdINSTALL(),
            new global::RepDaemon.Cmds.Utils.CmdABORT(),
        };

        /// <summary>
        /// The broader command set; unlike `SupportedForUkwQueries`, the constructor does not add
        /// it to `Queries`.
        /// </summary>
        private IVNWQuery[] SupportedQueries = new IVNWQuery[] {
            new CmdRESTORE(),
            new CmdFILE(),
            new CmdLIVEMSG(),
            new CmdCHECKKEY(),
            new CmdUSERINFOS (),        
            new CmdSERVERINFOS ()   ,         
            new CmdSERVICESTOP (),
            new CmdWRITEBASE (),
            new CmdPING (),
            new CmdHELP (),
            new CmdTIME (),
            new CmdDESKEY (),
            new CmdUSER (),
            new CmdREGISTER (),
            new CmdTOKENS (),
            new CmdPASS (),
            new CmdPROFILES (),
            new CmdKICK (),
            new CmdUPDATE (),
            new CmdQUERYCACHE (),
            new CmdREPLOGIN (),
            new CmdREPPASS (),
            new CmdASKJOB (),
            new CmdADDJOB (),
            new CmdCHKJOBS (),
            new CmdRETRJOB (),
            new CmdPUBLISHREPMAP (),
            new CmdCTRLREP (),            
            new CmdMajVteNF525 (),
            new CmdUSEROK (),
            new CmdSIGNAL (),
            new CmdRESYNC (),
            new CmdTRAITMENT (),
            new CmdISOLATION (),
            new CmdMODEECOLE (),
            new global::RepDaemon.Cmds.Utils.CmdENQUEUE(),
            new global::RepDaemon.Cmds.Utils.CmdSQL(),
            new global::RepDaemon.Cmds.Utils.CmdLIVEQUERY(),
            new global::RepDaemon.Cmds.Utils.CmdCOPY(),
            new CmdPlugin(),
            new CmdIMPORTSCHREP(),
            new CmdTransaction(),
            new CmdCommit(),
            new CmdRollBack(),
            new CmdACKRESYNC(),
            new CmdSOAP(),
            new CmdLOCALRESYNC(),
            new CmdBANDWITHTEST(),
            new CmdWHO(),
            new CmdMajVte(),
            new CmdSEARCHFORUPDATE(),
            new CmdREGRESSIONTESTS(),
            new global::RepDaemon.Cmds.Utils.CmdINTERCEPT(),
            new global::RepDaemon.Cmds.Utils.CmdCTRLBASE(),
            new global::RepDaemon.Cmds.Utils.CmdEXECUTENOW(),
        };

        #endregion Variables
        
        #region Attributs

        public RepDaemon(string configFilename, RepConfig RepConfiguration) : base(null) {

            // The thread is renamed only when needed, because some runtimes allow a thread name to
            // be set only once.
            if (Thread.CurrentThread.Name != "CORE")
                Thread.CurrentThread.Name = "CORE";
           
            norroZo.Parametre.SystemCaches.InitSystemCache(Caches, ParamsSet);            

            // START AUDIT : log header
            LogSystem.InitAudit();

            // The first delegate decides whether optional values may be collected. The second
            // sends a batch through `ManagerLink`.
            IOLicence.MetricsManager.App = new IOLicence.MetricsManager(
                // GetCanCollectOptionalParams
                (s) => _GeneralRepDaemonParams.GetBool("ParamsAllowUsingMetrics"),
                // SendMetricsHandler
                async (@this, metrics, etag, ct) => {
                    // Throwing `NotReadyException` while `ManagerLink` is still null tells the
                    // metrics manager that the send could not happen yet, instead of failing
                    // silently.
                    if (ManagerLink == null)
                        throw new IOLicence.MetricsManager.NotReadyException("L'envoi des métriques doit-être différé : le service n'est pas encore initialisé !");
                    // The `using` keeps the operation open until the awaited send finishes, so its
                    // traitment covers the whole network call.
                    using (CreateTraitment(LoadResources.LString.From("Envoi des métriques au manager"))) {
                        return await ManagerLink.SendMetrics(@this, metrics, etag, ct);
                    }
                }, true);
            // Static facts about the host and product are recorded once at start-up, before any
            // configuration is loaded.
            IOLicence.MetricsManager.App.Collect("os_version", System.Environment.OSVersion, false);
            IOLicence.MetricsManager.App.Collect("is_64", System.Environment.Is64BitOperatingSystem ? "1" : "0", false);
            IOLicence.MetricsManager.App.Collect("clr_version", System.Environment.Version, false);
            IOLicence.MetricsManager.App.Collect("culture", LoadPack.CurrentCulture.DisplayName, false);
            IOLicence.MetricsManager.App.Collect("version", LoadPack.ProductVersion, false);

            InstallTriggers(); 
            
            // plugins
            PluginManager pm = PluginManager.DefaultManager;

            string PluginPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase.Replace("file:///", "").Replace('/',Path.DirectorySeparatorChar));
            if (System.Environment.OSVersion.Platform == PlatformID.Unix)
                PluginPath = '/' + PluginPath;

            // All patterns are searched in the daemon's own folder, and the flags differ per
            // pattern. Discovery must come before `SetParamsList` and `InitPlugins` so the found
            // plugins receive the parameter set when initialized.
            pm.LookForPlugins(PluginPath, "Api*.dll", true, null, false);
            pm.LookForPlugins(PluginPath, "piu-*.dll", true, null, false);
            pm.LookForPlugins(PluginPath, "iw-*.dll", false, null, false);
            pm.LookForPlugins(PluginPath, "VReport.dll", false, null, false);
            pm.LookForPlugins(PluginPath, "ManagedReports.dll", false, null, false);            
            pm.LookForPlugins(PluginPath, "RepGestionBase.dll", false, null, false);
            pm.LookForPlugins(PluginPath, "RepDaemon.dll", false, null, false);
            pm.LookForPlugins(PluginPath, "ImpressionDirect.dll", false, null, false);
            pm.LookForPlugins(PluginPath, "ventes.dll", false, null, false);

            pm.SetParamsList(_ParamsSet);
            pm.InitPlugins();

            RepStream.InstallCertificatesValidation();

            _ConfigFilename = configFilename;

            CronTabExe = new global::RepDaemon.Utilitaires.RepCronTab(this);

            Doenoton = new RepDelayedExecute(this);
            Heart = new global::RepDaemon.Threads.RepHeartBeat(this, "NL-HRTB");
            _Announcer = new NewAnnouncer(this.Logs.CreateLogOperation("announcer"));

            // `SqlPool_NewSqlConnection` prepares statements on each new connection. The pool is
            // shared with the business layer only after these hooks are in place.
            SqlPool.PrepareOriginalSqlConnection += SqlPool_PrepareOriginalSqlConnection;
            SqlPool.OriginalSqlConnection += SqlPool_OriginalSqlConnection;
            SqlPool.NewSqlConnection += SqlPool_NewSqlConnection;
            // Business objects build the fields of their tables from the schema of this pool.
            RepMetier.Comportement.SchemaPool = SqlPool;
            this._config = RepConfiguration;

            IOLicence.MetricsManager.App.Collect("std_port", _config.StdListenPort, false);
            IOLicence.MetricsManager.App.Collect("binding_address", _config.ListenAddress, false);
            IOLicence.MetricsManager.App.Collect("is_tlr", _config.IsMasterRep ? "1" : "0", false);

            Queries.Add(SupportedForUkwQueries, true);

            this.ActionMsg += RepDaemon_ActionMsg;
            this.CreationContext += RepDaemon_CreationContext;
            this.DetachedSlot += RepDaemon_DetachedSlot;

            _IWebService = new WebService2.WebService(this);
            Synchronoton = new RepSynchro(this);
            QueuedWorker = new global::RepDaemon.Threads.RepQueuedWorker(this);

            EnterIsolationMode += (ContexteReplicateur ctx) => {
                if (Synchronoton != null) {
                    Synchronoton.Stop(ctx.ProgressTraitment);
                }
            };
            ExitIsolationMode += (ContexteReplicateur ctx) => {
                if (Synchronoton != null) {
                    Synchronoton.Start(ctx.ProgressTraitment);
                }
            };

            EnterModeEcole += (ContexteReplicateur ctx) => {
                if(Synchronoton != null) {
                    Synchronoton.Stop(ctx.ProgressTraitment);
                }
            };
            ExitModeEcole += (ContexteReplicateur ctx) => {
                if (Synchronoton != null) {
                    Synchronoton.Start(ctx.ProgressTraitment);
                }
            };
           
            // Runs last, after every worker above has been created.
            HeartProcsConfigure();            
            SetLogLevel();
        }

        /// <summary>
        /// PostgreSQL `PREPARE` is scoped to one session, so each new pooled connection must
        /// prepare these statements itself. Both statements take a priority and an inclusive `oa`
        /// range, and return operations ordered by `oa`.
        /// </summary>
        private void SqlPool_NewSqlConnection(ProgressTraitment tt, SqlConnectionsPool SqlPool, DbConnection NewConnection) {
            using (tt.Doing("Mise en place des requêtes préparées")) {
                // The last column is true when the operation targets no particular store.
                new SQLDirectReader(NewConnection, @"PREPARE nextrepjob (int, bigint, bigint) AS SELECT op_id, oa, opsize, typeop, (no_magasins IS NULL) FROM operations WHERE priority = $1 AND oa >= $2 AND oa <= $3 ORDER BY oa;").Execute(tt);
                // `<@` means "contained by". For example, `no_magasins` `{3,5}` with `$4`
                // `{1,3,5}` gives true, while `{3,7}` gives false. A null store list is always
                // true.
                new SQLDirectReader(NewConnection, @"PREPARE nextrepjobmag (int, bigint, bigint, bigint[]) AS SELECT op_id, oa, opsize, typeop, ((no_magasins IS NULL) OR no_magasins <@ $4) FROM operations WHERE priority = $1 AND oa >= $2 AND oa <= $3 ORDER BY oa;").Execute(tt);
            }
        }

        /// <summary>
        /// The `finally` block disposes the PID file even if closing the pool connections throws.
        /// </summary>
        ~RepDaemon() {
            try {
                if (this.SqlPool != null) {
                    this.SqlPool.CloseConnections(new ProgressTraitment("Fermeture connexions db".ToLString(), null, null));
                }
            }
            finally {
                if (_PIDFILE != null)
                    _PIDFILE.Dispose();
            }

        }

        public void Stop() {
            base.Stop();
        }

        /// <summary>
        /// Returns null on the TLR. Elsewhere it returns the synchronizer's manager, or null when
        /// no synchronizer has been created.
        /// </summary>
        public override ApiClientsManager GetApiManager() {
            if (IsTLR)
                return null;
            return Synchronoton?.ApiManager;
        }

        #endregion Attributs

        #region Fonctions 

        /// <summary>
        /// The sync step is persisted under `synchronization.step`, with `None` as the default. It
        /// is only set up once the service is installed; otherwise the field is left as it is.
        /// </summary>
        public void InitPersistentData() {
            if (this.Installed) {
                _SyncInProgress = new global::RepDaemon.Utilitaires.PersistentData<SyncBddStep>(this, "synchronization.step", SyncBddStep.None);
            }
        }

        /// <summary>
        /// Returns the version of the chosen tools. The configured folder is kept when both tools
        /// exist there and a version can be read from it. Otherwise installed PostgreSQL folders
        /// are scanned and the highest version wins. A changed path is saved to the configuration,
        /// and nothing found raises an exception.
        /// </summary>
        internal Version CheckOrFindBddUtilities(ProgressTraitment tt, bool forceDetection = false) {
            // Under Linux the client programs have no extension and live in
            // /usr/lib/postgresql/<version>/bin, whose folder name gives the version (no FileVersion).
            bool unix = System.Environment.OSVersion.Platform == PlatformID.Unix;
            var lookFor = unix ? new[] { "psql", "pg_dump" } : new string[] {
                "psql.exe",
                "pg_dump.exe",
            };
            // On Unix, the bin path `/usr/lib/postgresql/14/bin/` loses its trailing separator,
            // its parent is `/usr/lib/postgresql/14`, and the folder name `14` gives version 14.0.
            // Without `TrimEnd`, the name read would be `bin` and parsing would fail.
            Func<string, Version> utilitiesVersion = bin => {
                if (unix) {
                    int major;
                    return int.TryParse(Path.GetFileName(Path.GetDirectoryName(bin.TrimEnd(Path.DirectorySeparatorChar))), out major) ? new Version(major, 0) : null;
                }
                // On Windows, the version comes from the file version of the first tool,
                // `psql.exe`.
                var fv = FileVersionInfo.GetVersionInfo(Path.Combine(bin, lookFor[0]));
                return fv != null ? new Version(fv.FileVersion) : null;
            };

            Version bestUtilitiesVersion = null;

            // find default
            string bestUtilitiesPath = this._config.BddSaveUtilities;
            // With `forceDetection`, the configured folder is ignored and a full scan always runs.
            bool found = !forceDetection && !string.IsNullOrWhiteSpace(bestUtilitiesPath);
            if (found) {
                // Every listed tool must exist; one missing file rejects the folder.
                foreach (var fileName in lookFor) {
                    if (!File.Exists(Path.Combine(bestUtilitiesPath, fileName)))
                        found = false;
                }
            }
            if (found) {
                bestUtilitiesVersion = utilitiesVersion(bestUtilitiesPath);
            }

            // (re)find
            if (!found || bestUtilitiesVersion == null) {
                // Rescans when the configured folder is missing, incomplete or unversioned. On
                // Windows it checks every fixed drive's Program Files folders; on Unix it checks
                // `/usr/lib/postgresql`. Each subfolder of the PostgreSQL folder is a candidate.
                using (tt.LogDoing("Recherche des utilitaires de base de données"))
                    foreach (var drive in unix ? new[] { "/" } : System.IO.DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed).Select(d => d.Name)) {
                        {
                            foreach (var progFiles in unix ? new[] { "usr/lib" } : new[] { "Program Files", "Program Files (x86)" }) {
                                if (Directory.Exists(Path.Combine(drive, progFiles, unix ? "postgresql" : "PostgreSQL"))) {
                                    foreach (var pgDir in Directory.GetDirectories(Path.Combine(drive, progFiles, unix ? "postgresql" : "PostgreSQL"))) {
                                        // look for all utilities
                                        found = true;
                                        foreach (var fileName in lookFor) {
                                            if (!File.Exists(Path.Combine(pgDir, "bin", fileName)))
                                                found = false;
                                        }

                                        if (found) {
                                            var version = utilitiesVersion(Path.Combine(pgDir, "bin"));
                                            if (version != null) {
                                                // The comparison is strict, so among equal versions
                                                // the first folder scanned is kept.
                                                if (bestUtilitiesVersion == null || bestUtilitiesVersion < version) {
                                                    bestUtilitiesVersion = version;
                                                    // A trailing separator is stored, which the Unix
                                                    // version parser trims again.
                                                    bestUtilitiesPath = Path.Combine(pgDir, "bin") + Path.DirectorySeparatorChar;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
            }

            if (bestUtilitiesVersion != null) {
                // Compared as plain strings. For example, a configured `C:\pg\bin` against a
                // detected `C:\pg\bin\` counts as a change, and the configuration is rewritten.
                if (bestUtilitiesPath != this._config.BddSaveUtilities) {
                    this.Logs.Log(LogLevel.INFO, $"Les utilitaires de base de données ont été détectés dans {bestUtilitiesPath}");
                    this._config.BddSaveUtilities = bestUtilitiesPath;
                    this.SaveConfig();
                }
            }
            else {
                throw new Exception("Les utilitaires PostgreSQL (psql, pg_dump, ...) n'ont pas été trouvés !");
            }

            return bestUtilitiesVersion;
        }

        /// <summary>
        /// A named semaphore serializes writers across processes that share the same configuration
        /// file. The whole collection is reloaded so other services' entries are preserved, and
        /// every entry with this `ServiceId` is replaced. If none matches, the file is rewritten
        /// with its content unchanged.
        /// </summary>
        public void SaveConfig() {
            Semaphore sem = new Semaphore(1, 1, "polarisrepconsole-save-config");
            sem.WaitOne();
            try {
                RepConfigsCollection Configsxml = SerializableXml<RepConfigsCollection>.LoadFromXmlFileWithError(_ConfigFilename);

                for (int i = 0; i < Configsxml.RepServices.Count; i++) {
                    if (Configsxml.RepServices[i].ServiceId == this._config.ServiceId) {
                        Configsxml.RepServices[i] = this._config;
                    }
                }
                try {
                    // Clears any leftover temporary file before writing; deleting a missing file
                    // does not throw.
                    new FileInfo(_ConfigFilename + ".tmp").Delete();
                    Configsxml.SaveToHumanXmlFile(_ConfigFilename + ".tmp");
                }
                catch (Exception ex) {
                    throw ex;
                }
                System.IO.FileInfo actualFile = new System.IO.FileInfo(_ConfigFilename + ".tmp");
                // Moves the new file over the configuration and keeps the previous content as
                // `.sav`.
                actualFile.Replace(_ConfigFilename, _ConfigFilename + ".sav");
            }
            finally {
                // Released in `finally`, so a failed save does not block other writers.
                sem.Release();
            }
        }

        /// <summary>
        /// Uses the remote alias when it is set; otherwise returns, for example, `srv (5000)` for
        /// host `srv` on port 5000.
        /// </summary>
        public override string ToString() {
            if (_config != null && _config.RemoteConfiguration != null && _config.RemoteConfiguration.RepAlias != "")
                return _config.RemoteConfiguration.RepAlias;
            return _config.HostName + " (" + _config.StdListenPort + ")";
        }

        public override bool HaveChild => _RepChildrens.Count > 0;

        /// <summary>
        /// Rebuilds the map of child replicators from `rep_replicateur`, taking those under this
        /// replicator that are not quarantined. It schedules any planned restorations and creates a
        /// sync point when children were added or regrouped. Finally it swaps in the new map and
        /// kicks online child sessions that are no longer authorized.
        /// </summary>
        internal void RefreshChild(ContexteReplicateur ctx) {
            using (ctx.Doing("Détermination du nombre de fils dans le schéma de réplication")) {
                var oldChilds = this._RepChildrens;
                var childs = new ConcurrentDictionary<ulong, RepChild>();
                var autorizedReps = new List<string>();

                string NumRep = Env.NoReplicateur;

                // Returns early, keeping the previous map, when this service has no number in the
                // database yet.
                if (NumRep == "") {
                    ctx.Logs.Warning("Le service n'a pas encore été créé dans la base, impossible de déterminer le nombre de fils dans le schéma de réplication !");
                    return;
                }

                // Columns 0-5 are read by position further down, so reordering the SELECT changes
                // what each read returns. `{0}` receives the service number converted to `Int64`.
                ctx.SqlForEach("SELECT url, port, action & 1, no_rep_replicateur, action, synchro_a_faire, no_groupe_magasins, no_groupe_magasins_cli FROM rep_replicateur WHERE no_replicateur_maitre = {0} AND quarantaine = 0",
                delegate (DbDataReader reader) {
                    var noRepMag = ExtDataReader.GetUInt64(reader, "no_rep_replicateur");
                    var url= reader.GetString(0);
                    var port= reader.GetInt32(1);
                    // Bit 1 of `action` clear means authorized. Unauthorized children are still
                    // put in the map, so they count for `HaveChild`, but their sessions are kicked
                    // below.
                    if (reader.GetInt32(2) == 0) {    // autorized child
                        autorizedReps.Add(noRepMag.ToString());
                    }
                    childs.TryAdd(noRepMag, new RepChild() {
                        No = noRepMag,
                        NoGroupeMagasins = reader.GetUInt64("no_groupe_magasins"),
                        NoGroupeClients = reader.GetUInt64("no_groupe_magasins_cli")
                    });

                    var action = (RepCommon.Constantes.RepActions)reader.GetInt32(4);
                    // A non-empty `synchro_a_faire` holds the planned date of a restoration. When
                    // the Restoration action flag is also set, a background task waits until that
                    // date and then disconnects the child's sessions.
                    if (reader.GetString(5) is string restoreStatus && restoreStatus != "" && (action & RepCommon.Constantes.RepActions.Restoration) != 0) {
                        BackgroundTaskRun<DateTime>(async (ProgressTraitment ltt, DateTime plannedDate) => {
                            using (ltt.Doing("Gestion d'une synchro locale planifiée")) {
                                // attendre que l'heure arrive
                                int waitFor = (int)(plannedDate - DateTime.UtcNow).TotalMilliseconds;
                                if (waitFor > 0) {
                                    using (ltt.Doing("Attente de l'heure planifiée ({0})", plannedDate.ToLocalTime().ToString())) {
                                        await Task.Delay(waitFor, ltt.CancellationToken).ConfigureAwait(false);
                                    }
                                }
                                // déconnexion du service currently on-line
                                using (ltt.Doing("Déconnexion du service")) {
                                    foreach (var slot in Slots) {
                                        RepSessionData slotData = slot.ContextData as RepSessionData;
                                        if (slotData != null && (slotData.SessionMode & ConnexionModes.cmRepToRepCli) > 0) {
                                            // Sessions are matched by comparing the service's
                                            // internal number with the child number as text.
                                            if (slotData.Service != null && slotData.Service.NoInterne == noRepMag.ToString()) {
                                                Logs.Info("Déconnexion du service {0} pour synchronisation planifiée", slotData.Service.ServiceName);
                                                this.KickSlot(ltt, RepClient.Constantes.RepBrokeReason.ApiRefused, slot);
                                            }
                                        }
                                    }
                                }
                            }
                        }, RepCommon.StringSQL.FromSQLDateTime(restoreStatus), null);
                    }
                },  Convert.ToInt64(NumRep));
                // A sync point is created when there are more children than before, or when a
                // known child's store group or client group changed. For example, child 1 moving
                // from group 5 to group 6 triggers one. Removing a child alone does not.
                if (childs.Count > oldChilds.Count || !childs.Values.All(child => {
                    if (oldChilds.TryGetValue(child.No, out RepChild oldChild)) {
                        if (oldChild.NoGroupeMagasins != child.NoGroupeMagasins || oldChild.NoGroupeClients != child.NoGroupeClients) {
                            return false;
                        }
                    } 
                    return true;
                })) {
                    //création d'une synchro point pour les filles qui ne sont pas connectées au TLR
                    global::RepDaemon.Utilitaires.BddSyncBuilder.CreateNewSyncPoint(this);
                }
                // The map is replaced as a whole, so readers see either the old map or the new
                // one, never a half-built one.
                this._RepChildrens = childs;

                // déconnexion des filles non autorisées
                var slots = Slots;
                var slotsToKick = new List<VNWSlot>();
                foreach (var slot in slots) {
                    // déconnexion si n'appartenant plus à la bonne rep fille
                    RepSessionData slotData = slot?.ContextData as RepSessionData;
                    if (slot != null && slot.Online && slotData != null && (slotData.SessionMode & ConnexionModes.cmRepToRepCli) > 0 && slotData.Service != null && !autorizedReps.Contains(slotData.Service.NoInterne)) {
                        slotsToKick.Add(slot);
                    }
                }
                base.KickSlots(ctx.ProgressTraitment, RepClient.Constantes.RepBrokeReason.NotAllowed, slotsToKick);
            }
        }

        /// <summary>
        /// Returns the first slot whose replication part reports this remote NUR, or null if there
        /// is none.
        /// </summary>
        public VNWSlot FindReplicationSlotByNUR(int NUR) {
            foreach (var slot in Slots) {
                if (slot != null && slot.ContextData != null) {
                    if (slot.ContextData is RepSessionData data) {
                        if (data.Service is RepSessionData.RepPart part) {
                            if (part.RemoteNUR == NUR)
                                return slot;
                        }
                    }
                }
            }
            return null;
        }

        #endregion Fonctions

        #region Cache

        public readonly global::RepDaemon.Utilitaires.ReplicationStats RepStats = new global::RepDaemon.Utilitaires.ReplicationStats();

        Object _RepairPhotoMutex = new Object();

        /// <summary>
        /// Guarded by `LTokensMutex`.
        /// </summary>
        private IOLicence.TokensCollection _LTokens = new IOLicence.TokensCollection();
        private readonly Object LTokensMutex = new object();

        HashSet<string> TablesNotifyTA = new HashSet<string>();

        string _No_Magasin = "";

        internal readonly HttpSessionsManager _SessionsManager = new HttpSessionsManager();
        internal readonly object _NbConnexionsTAMutex = new object();

        readonly string _ConfigFilename = "";
        public readonly RepSqlTableCacheControler CacheControler = new RepSqlTableCacheControler();


        public string AnnounceString = "discover.polaris.class.1";

        /// <summary>
        /// A counting semaphore that lets at most eight holders in at once.
        /// </summary>
        private Semaphore _DispatchOpMaxBlocker = new Semaphore(8, 8);


        #endregion Variables

        #region Serveur

        internal readonly RepState _CurrentServiceState = new RepState();
        ConcurrentDictionary<ulong, RepChild> _RepChildrens = new ConcurrentDictionary<ulong, RepChild>();

        /// <summary>
        /// Starts at `int.MaxValue` until a real count is stored.
        /// </summary>
        int _NbReplicateurs = int.MaxValue;
        /// <summary>
        /// A `SemaphoreSlim` with a count of 1 acts as a mutex that can also be awaited.
        /// </summary>
        SemaphoreSlim _ReloadingCertificateMutex = new SemaphoreSlim(1);
        readonly object _PlanifiedClosingMutex = new object();
        DateTime _PlanifiedDateTime = DateTime.Now;

        readonly SemaphoreSlim _CompactLogSyncObj = new SemaphoreSlim(1);

        internal readonly object _NbDatabaseDumpInProgressMutex = new object();

        SemaphoreSlim _DoingTokenPendingTransfert = new SemaphoreSlim(1);

        object LoadTokenMutex = new object();


        #endregion Serveur

        #region Stats

        #endregion stats

        #region Logs

        /// <summary>
        /// Bound to the application log system by a field initializer, so it is already set when
        /// the constructor calls `InitAudit`.
        /// </summary>
        public readonly ULogSystem LogSystem = ULog.AppLog.LogSystem;


        #endregion Logs

        #region Repairing

        readonly object _RepairThreadMutex = new object();
        /// <summary>
        /// Starts enabled.
        /// </summary>
        bool _AutoCorrection = true;


        #endregion Repairing

        #region Certificates

        #endregion Certificates
    }
}
