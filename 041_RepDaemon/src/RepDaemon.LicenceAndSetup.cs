/*
 * Loads the licence and its machine binding, keeps user tokens in line with the licence and the
 * database, and starts or stops the daemon's sub-services. It also applies local and remote
 * configuration changes. LoadLicence sets _Installed only once every step has passed, and
 * LoadTokens and StartServices do their work only when that flag is set, so the licence must be
 * loaded first. LoadTokens rebuilds the shared _LTokens collection under LTokensMutex, and
 * SetMaximumSlots later reads its size. CountReplicateurs stores the replicator count in
 * _NbReplicateurs, which SetMaximumSlots also uses when no explicit slot limit is configured.
 * ReloadRemoteConf reads the remote configuration row for this host and port, then always hands
 * the result to the configuration's ApplyRemoteChanges along with the previous remote
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Data.Common; 
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;

using NetworkLayer;
using NetworkLayer.Utilitaires;
using NetworkLayer.Comm;
using IOLicence;
using RepGestionBase;
using RepGestionBase.Replication;
using logger;
using LoadResources;
using RepCommon;
using RepCommon.Constantes;
using TemplateObjet;
using PlugIns;
using RepGestionSQL;
using RepClient;
using RepClient.Utilitaires;
using RepClient.RepMessaging;
using norroZo.IMail;
using RepDaemon.Manager;
using RepDaemon.Utilitaires;


namespace RepDaemon
{
    public sealed partial class RepDaemon : ReplicationDaemon, IDaemon.IServiceDaemon
    {
        // Vérifie la disponibilité des tokens ...
        public void LoadTokens(ProgressTraitment LoadTraitment,  DbConnection SqlConnection)
        {
            // Nothing is loaded while the licence is not installed; _Installed is only set to true
            // at the end of a successful LoadLicence.
            if (_Installed)
            {
                // The monitor is entered before the try so that the finally's Monitor.Exit runs
                // only when LoadTokenMutex is actually held; if the cancelable enter throws, no
                // exit is attempted. The monitor serialises concurrent token loads.
                LoadTraitment.CancelableEnterMonitor(LoadTokenMutex);
                try
                {
                    using (var token = LoadTraitment.Doing("Synchronisation des jetons utilisateurs"))
                    {
                        // The reference set is built from the licence, and expired tokens are
                        // purged from it, so expired tokens are never inserted into or kept in the
                        // database below.
                        TokensCollection loadedTokens = new TokensCollection(Licence);
                        loadedTokens.CreateFromOriginals();
                        using (var token2 = LoadTraitment.Doing("Purge des jetons utilisateurs"))
                            loadedTokens.PurgeExpiredTokens();
                        TokensCollection tokensOriginals = null, tokensExploitation = null;
                        // Reads the token rows of the database into two collections: the stored
                        // originals and the working set that ends up in _LTokens.
                        LoadTokensFromBase(LoadTraitment, SqlConnection, out tokensOriginals, out tokensExploitation);
                        // Only the master replicator reconciles the database with the licence;
                        // other replicators take whatever the database currently holds.
                        if (Config.IsMasterRep)
                        {
                            // An empty token table triggers a full redeploy: both token tables are
                            // emptied, because the condition "True" matches every row, and then
                            // every licence token is inserted.
                            if (tokensOriginals.Count == 0)
                            {
                                LoadTraitment.Logs.Warning(new UEG_Exception(0x200006B));
                                using (var token2 = LoadTraitment.Doing("Déploiement des jetons depuis la licence"))
                                {
                                    var noReplicateur = Env.NoReplicateur;
                                    RepGestionBase.Replication.Instructions instructions = new RepGestionBase.Replication.Instructions();
                                    instructions.Add(new RepGestionBase.Replication.InstructionDeleteWithCondition("rep_wanted_token", "True", false));
                                    instructions.Add(new RepGestionBase.Replication.InstructionDeleteWithCondition("rep_token", "True", false));
                                    foreach (var token3 in loadedTokens)
                                    {
                                        // Each row stores the replicator number, the token's XML
                                        // definition, the numeric kind written as a string (an
                                        // enum value of 2 is stored as "2") and the token uid.
                                        instructions.Add(new RepGestionBase.Replication.InstructionInsert("rep_token", new RepGestionBase.Replication.Field[] {
                                        new RepGestionBase.Replication.Field("no_rep_replicateur", noReplicateur),
                                        new RepGestionBase.Replication.Field("xml_def", token3.OriginalToken.ToString()),
                                        new RepGestionBase.Replication.Field("type", Convert.ToString(Convert.ToInt32(token3.OriginalToken.Kind))),
                                        new RepGestionBase.Replication.Field("uid", token3.OriginalToken.Uid)
                                    }));
                                    }
                                    // The deletes and inserts run as a single operation at maximum
                                    // priority, with triggers disabled for this redeploy.
                                    var repOp = new RepGestionBase.Replication.Operation();
                                    repOp.Priority = RepPriorities.Maximum;
                                    repOp.Instructions.Add(instructions);
                                    repOp.DisableTriggers = true;
                                    repOp.TraitementOperation(LoadTraitment, CreateEnvironment(), SqlConnection);
                                    // Rereading the table makes the in-memory collections match
                                    // the rows actually written. After that, the loaded set and
                                    // the working set both point to the same collection.
                                    LoadTokensFromBase(LoadTraitment, SqlConnection, out tokensOriginals, out tokensExploitation);
                                    loadedTokens = tokensOriginals;
                                    tokensExploitation = tokensOriginals;
                                }
                            }
                            else
                            {
                                // An update is needed when the totals differ, or when the totals
                                // match but a kind has a different count of Free, InUse or
                                // Transferred tokens. For example, 3 A + 2 B in the licence
                                // against 4 A + 1 B in the database gives 5 each, but kind A
                                // differs, so an update runs.
                                bool doNeedUpdate = tokensOriginals.Count != loadedTokens.Count;
                                if (!doNeedUpdate)
                                    foreach (TokenKind v in Enum.GetValues(typeof(TokenKind)))
                                        if (loadedTokens.NbTokens(TokenState.Free | TokenState.InUse | TokenState.Transferred)[v] != tokensOriginals.NbTokens(TokenState.Free | TokenState.InUse | TokenState.Transferred)[v])
                                        {
                                            doNeedUpdate = true;
                                            break;
                                        }
                                if (doNeedUpdate)
                                {
                                    using (var token2 = LoadTraitment.Doing("Mise à jour des jetons de la base de données"))
                                    {
                                        var noReplicateur = Env.NoReplicateur;
                                        RepGestionBase.Replication.Instructions instructions = new RepGestionBase.Replication.Instructions();
                                        // Licence tokens missing from the database are logged,
                                        // queued for insertion and added to the working set.
                                        foreach (var token3 in loadedTokens)
                                            if (!tokensOriginals.Contains(token3))
                                            {
                                                LoadTraitment.Logs.Warning(new UEG_Exception(0x20000B2, token3.OriginalToken.Kind.ToString()));
                                                instructions.Add(new RepGestionBase.Replication.InstructionInsert("rep_token", new RepGestionBase.Replication.Field[] {
                                                new RepGestionBase.Replication.Field("no_rep_replicateur", noReplicateur),
                                                new RepGestionBase.Replication.Field("xml_def", token3.OriginalToken.ToString()),
                                                new RepGestionBase.Replication.Field("type", Convert.ToString(Convert.ToInt32(token3.OriginalToken.Kind))),
                                                new RepGestionBase.Replication.Field("uid", token3.OriginalToken.Uid)
                                            }));
                                                tokensExploitation.Add(token3);
                                            }
                                        // Database tokens that the licence no longer holds are
                                        // logged, deleted by uid (with the uid escaped through
                                        // AddSlash) and removed from the working set.
                                        foreach (var token3 in tokensOriginals)
                                            if (!loadedTokens.Contains(token3))
                                            {
                                                LoadTraitment.Logs.Warning(new UEG_Exception(0x20000B3, token3.OriginalToken.Kind.ToString()));
                                                instructions.Add(new RepGestionBase.Replication.InstructionDeleteWithCondition("rep_token", "uid = '" + StringSQL.AddSlash(token3.OriginalToken.Uid) + "'", false));
                                                tokensExploitation.Remove(token3);
                                            }
                                        // The operation runs, and the table is reread, only when
                                        // at least one instruction was queued. The reread replaces
                                        // the locally edited working set with the stored rows.
                                        if (instructions.Count > 0)
                                        {
                                            var repOp = new RepGestionBase.Replication.Operation();
                                            repOp.Priority = RepCommon.Constantes.RepPriorities.Maximum;
                                            repOp.Instructions.Add(instructions);
                                            repOp.TraitementOperation(LoadTraitment, CreateEnvironment(), SqlConnection);
                                            LoadTokensFromBase(LoadTraitment, SqlConnection, out tokensOriginals, out tokensExploitation);
                                        }
                                    }
                                }
                            }
                        }

                        // Tout passer
                        var refreshTokens = new TokensCollection(Licence);
                        // Swaps in the new collection under LTokensMutex. A token already present
                        // in the old _LTokens is carried over as the existing object rather than
                        // the freshly read one, so whatever that object holds is kept. Tokens
                        // absent from the working set drop out.
                        lock (LTokensMutex)
                        {
                            foreach (Token token2 in tokensExploitation)
                                if (_LTokens != null && _LTokens.Contains(token2))
                                    refreshTokens.Add(_LTokens[token2]);
                                else
                                    refreshTokens.Add(token2);
                            _LTokens = refreshTokens;
                        }
                        
                        // Pending transfers run only after _LTokens has been replaced, so they see
                        // the refreshed set.
                        RunPendingTokensTransferts();
                        // Only Free and InUse tokens appear in this count; Transferred tokens are
                        // left out.
                        if (_LTokens != null)
                            LoadTraitment.Logs.Info("Jetons chargés pour ce réplicateur : {0}", TokensCollection.ShowTokens(_LTokens.NbTokens(TokenState.Free | TokenState.InUse)));
                        else
                            LoadTraitment.Logs.Info("Jetons chargés pour ce réplicateur : aucun");
                    }
                }
                finally
                {
                    Monitor.Exit(LoadTokenMutex);
                }
            }
        }

        /// <summary>
        /// Stops the synchroniser first, then the cron and job runners, then the manager link if
        /// one exists. Each Stop task is waited on before the next begins, so shutdown is
        /// sequential.
        /// </summary>
        private void StopServices(ProgressTraitment tt)
        {
            using (var log = tt.Doing("Arrêt des sous-services"))
            {
                log.SetProgress("Arrêt de la réplication");
                Synchronoton.Stop(tt);
                CronTabExe.Stop(tt).Wait();
                Doenoton.Stop(tt).Wait();
                if (ManagerLink != null)
                    ManagerLink.Stop(tt).Wait();
            }
        }

        public void StartServices()
        {
            // When the licence is not installed, running sub-services are stopped instead of
            // started.
            if (Installed)
            {
                using (var log = CoreTraitment.Doing("Démarrage des sous-services"))
                {
                    try
                    {
                        // A synchroniser start failure is only logged; the manager link, cron and
                        // job services still start.
                        if (Synchronoton != null) Synchronoton.AssureStarted(CoreTraitment);
                    }
                    catch (Exception E) { CoreTraitment.Logs.Error(E); }
                }
                // A new manager link is created and started before the previous one is stopped,
                // and ManagerLink already points to the new instance while the old one shuts down.
                var mLCopy = ManagerLink;
                ManagerLink = new ManagerLink(this);
                ManagerLink.Start(CoreTraitment).Wait();
                if (mLCopy != null)
                    mLCopy.Stop(CoreTraitment).Wait();
                CronTabExe.Start(CoreTraitment).Wait();
                Doenoton.Start(CoreTraitment).Wait();

                // Photo mirroring runs as a background task and is not awaited here.
                BackgroundTaskRun(DoPhotoMirroringAsync);
            }
            else
                StopServices(CoreTraitment);
       }
        
        // Vérifie la validité de la licence ...
        public void LoadLicence(ProgressTraitment tt)
        {
            ULog Logs = tt.Logs;
            using (tt.Doing("Chargement de la licence"))
            {
                var path = _config.LicencePath;
                // The flag is cleared first and set again only at the end of the try. Any
                // exception on the way leaves it false, clears _LTokens and _environment, and is
                // logged as critical rather than thrown.
                _Installed = false;
                try
                {
                    try
                    {
                        // A failed read of licence.xml under LicencePath is rewrapped with its own
                        // error code, which the outer catch wraps again.
                        Licence.LoadLicenceFromDisk(path + "licence.xml");
                    }
                    catch (Exception E) { throw new UEG_Exception(E, 0x200005F); }

                    // Tester si nous sommes en mode testing ...
                    if (System.IO.File.Exists(_config.ZonePath + "testing"))
                        _TestingMode = true;

                    try
                    {
                        // An empty computer identifier aborts the load, since the machine binding
                        // cannot be checked without it.
                        var LKey = IOLicenceKeeper.GetComputerID();
                        if (LKey == "")
                            throw new UEG_Exception(0x200006A);

                        // The previous NUR is kept so that the log system is reseeded only when
                        // the loaded keeper carries a different one.
                        var oldNUR = 0;
                        if (_environment != null)
                            oldNUR = _environment.NUR;
                        _environment = IOLicenceKeeper.LoadFromDisk(path + "keeper.xml");
                        // The binding fails when keeper.xml is missing or names another computer
                        // or another licence. Loading then continues only when IOLicence's private
                        // key field is non-null, in which case the bypass is only logged.
                        if (_environment == null || _environment.ComputerID != LKey || _environment.LicenceID != Licence.LicenceID)
                        {
                            if (IOLicence.IOLicence.ZALVARENPrivateKey == null)
                                throw new Exception(LoadPack.Translate("Err. : la licence n'est pas attachée à cette machine!"));
                            Logs.Info("Licence non attachée à la machine; mais installation ZALVAREN Informatique détectée (licence bypass)");
                        }
                        if (oldNUR != _environment.NUR)
                        {
                            Logs.LogSystem.SetSeed(_environment.NUR);
                        }
                        Logs.LogSystem.ChangeNUR(_environment.NUR);
                        // Any audit log that is already open is closed before a new audit manager
                        // is opened for the current NUR.
                        Logs.LogSystem.CloseAuditNF525();
                        // The audit directory is per NUR when IsTLR is set, and fixed to "local"
                        // otherwise. For example, NUR 42 with IsTLR gives ZonePath/audit-nf525/42.
                        logger.GestionnaireAuditNF525 auditManager = new logger.GestionnaireAuditNF525(_environment.NUR, IsTLR ? Path.Combine(Config.ZonePath, "audit-nf525", _environment.NUR.ToString()) : Path.Combine(Config.ZonePath, "audit-nf525", "local"));
                        // Outside IsTLR, each new audit event asks the synchroniser, when it
                        // exists, to push via SynchroJET.
                        if (!IsTLR)
                            auditManager.NewEvent += (s, e) => Synchronoton?.SynchroJET();
                        Logs.LogSystem.OpenAuditNF525(auditManager);
                    }
                    catch (Exception E) { throw new UEG_Exception(E, 0x2000067); }

                    // A product version at or below the licence's VersionMax is authorised. A
                    // newer version is authorised only when the private key field is present; for
                    // example, version 5 against a VersionMax of 4 is refused without that key.
                    if (LoadPack.ProductVersion <= Licence.VersionMax)
                        LicenceAuthorized = true;
                    else
                    {
                        if (IOLicence.IOLicence.ZALVARENPrivateKey == null)
                            LicenceAuthorized = false;
                        else
                            LicenceAuthorized = true;
                    }

                    if (!LicenceAuthorized)
                        Logs.Info("La licence ne permet pas l'utilisation de cette version du logiciel");

                    try
                    {
                        // Errors while checking expiry are swallowed, so LicenceDisallowed then
                        // keeps its previous value.
                        LicenceDisallowed = Licence.IsDisallowed();
                        if (LicenceDisallowed)
                            Logs.Info("La licence a expiré le {0}!", Licence.GetExpirationDate());
                    }
                    catch { }
                    if (_environment != null)
                        IOLicence.MetricsManager.App.Collect("nur", _environment.NUR);

                    // Both built-in query sets are registered, with a different boolean flag for
                    // each, before any plugin commands are added.
                    Queries.Add(SupportedForUkwQueries, true);
                    Queries.Add(SupportedQueries, false);
                    // Chargement des commandes aditionnelles d'ajoutées par les plugins
                    foreach (PluginDaemonCmd plugEmt in PluginManager.DefaultManager.GetEntriesByType(typeof(PluginDaemonCmd), Licence))
                    {
                        try
                        {
                            Queries.Add((IVNWQuery)plugEmt.CreatePluginObject());
                        }
                        catch (Exception E) { Logs.Warning(E, "Impossible de charger le plugin «{0}» !", plugEmt.Name); }
                    }
                    foreach (PluginWebControler wpe in PluginManager.DefaultManager.GetEntriesByType(typeof(PluginWebControler), Licence))
                    {
                        try
                        {
                            wpe.Attach(_IWebService);
                        }
                        catch (Exception E) { Logs.Warning(E, "Impossible de charger le plugin «{0}» !", wpe.Name); }
                    }

                    _Installed = true;
                }
                catch (Exception E)
                {
                    _LTokens = null;
                    _environment = null;
                    Logs.Critical(new UEG_Exception(E, 0x2000067));
                }
                finally
                {
                    // _environment is never left null by this method; after a failure it becomes
                    // an empty keeper object.
                    if (_environment == null)
                        _environment = new IOLicenceKeeper();
                }
            }
        }

       
        /// <summary>
        /// Translates a daemon action into a protocol reply code. Actions not listed keep OTHER, so
        /// PacketToReturn is null and no reply packet is built here.
        /// </summary>
        private void RepDaemon_ActionMsg(VNWDaemon Daemon, VNWSlot Slot, VNWPacket SourcePacket, VNWDaemonAction Action, out VNWPacket PacketToReturn)
        {
            RepProtocol rep = RepProtocol.OTHER;
            switch (Action)
            {
                case VNWDaemonAction.InvalideLicence:
                    rep = RepProtocol.NO_LICENCE;
                    break;
                case VNWDaemonAction.InvalideSessionID:
                    rep = RepProtocol.BAD_SESSION;
                    break;
                case VNWDaemonAction.BadPassword:
                    rep = RepProtocol.BAD_PASSWORD;
                    break;
                case VNWDaemonAction.SilentClose:
                    rep = RepProtocol.LOCAL_BE_DISCONNECT;
                    break;
                case VNWDaemonAction.SpecialSlot:
                    rep = RepProtocol.PROBLEM_SRC;
                    break;
                case VNWDaemonAction.CloseSession:
                    rep = RepProtocol.INFO_LOG_CLOSED;
                    break;
            }
            if (rep != RepProtocol.OTHER)
                PacketToReturn = Cmds.CmdGeneric.GetResponsePacket(Slot, SourcePacket, rep);
            else
                PacketToReturn = null;
        }

        /// <summary>
        /// Facilité : provoque le mode débogage; que l'on soit en Debug ou en release
        /// </summary>
        public void DebugMode()
        {
            // Only sets the flag; it takes effect the next time SetLogLevel runs.
            _ForceDebug = true;
        }

        /// <summary>
        /// Debug logging is enabled when it was forced through DebugMode, when a file named "debug"
        /// exists in ZonePath, or when UltraDebugLog is set. Auto-flush follows the resulting mode.
        /// </summary>
        public void SetLogLevel()
        {
            Logs.LogSystem.DebugMode = _ForceDebug;
            if (System.IO.File.Exists(_config.ZonePath + "debug"))
            {
                Logs.Info("Le fichier {0} a été trouvé : passage en mode débogage intensif forcé !", _config.ZonePath + "debug");
                Logs.LogSystem.DebugMode = true;
            }
            if (UltraDebugLog)
                Logs.LogSystem.DebugMode = true;
            LogSystem.AutoFlush = Logs.LogSystem.DebugMode;
            LogSystem.Flush();
        }

        public void CloseLogStreams()
        {
           LogSystem.Close();
        }

        /// <summary>
        /// Notifie les utilisateurs de supports de synchronisation (les utilisateurs de parallèles)
        /// de l'entrée en maintenance
        /// </summary>
        /// <param name="sqlConnection">Une connexion SQL ouverte (pour avoir les adresses d'utilisateurs)</param>
        public void AccesMaintenance(ProgressTraitment tt, DbConnection sqlConnection, string identiteRevetie, TokenKind typeJeton, string maintenanceSessionId)
        {
            // The body lines built here have their line breaks turned into <br/> below, so the
            // mail body is sent as HTML line breaks.
            StringBuilder bodyBuilder = new StringBuilder();
            bodyBuilder.AppendLine(LoadPack.StringFormat("Un accès de maintenance a commencé sur votre service de réplication {0}.", ToString()));
            bodyBuilder.AppendLine(LoadPack.StringFormat("Lors de cet accès, se déroulant dans le cadre de notre programme de télémaintenance, un technicien agréé par nos services va avoir accès à votre infrastructure en tant que {0} ({1}).", identiteRevetie, EnumDescription.ReturnDescription(typeJeton)));
            bodyBuilder.AppendLine();
            bodyBuilder.AppendLine(LoadPack.StringFormat("Cet accès à été autorisé par nos serveurs de sécurité sous la session n°{0}.", maintenanceSessionId));
            bodyBuilder.AppendLine();
            bodyBuilder.AppendLine(LoadPack.StringFormat("Si vous n'avez pas été prévenu ou désirez obtenir plus d'informations, contactez votre service technique en précisant le numéro de session ci-dessus."));
            bodyBuilder.AppendLine(LoadPack.StringFormat("Pour plus de sécurité, une copie intégrale des commandes effectuées sous cet accès vous sera envoyée à la fin de la session."));
            try
            {
                // The context gives access to the audit log and to mail sending; the audit entry
                // is written before the mail is sent.
                using (var ctx = new ContexteReplicateur(tt, CreateEnvironment(), sqlConnection))
                {
                    ctx.Logs.NF525.Audit240_OperationMaintenance(string.Format("Début télémaintenance : session n°{0}, utilisateur {1}", maintenanceSessionId, identiteRevetie));
                    new norroZo.IMail.MetierMsg(LoadPack.StringFormat("Début de l'accès maintenance n°{0}", maintenanceSessionId))
                    {
                        MessageBody = bodyBuilder.Replace("\r\n", "<br/>").ToString()
                    }.SystemSend(ctx, TypeInfoSyst.Debut);
                }
            }
            catch (Exception E) { tt.Logs.Warning(E); } // On ne propage pas aux clients
        }
        
        /// <summary>
        /// Positionne le nombre maximum de slots en fonction de la configuration et du nombre de réplicateurs connus
        /// (le nombre de jetons est aussi un critère)
        /// </summary>
        internal void SetMaximumSlots(RepConfig Source)
        {
            // A configured limit above zero is used as-is. Otherwise the limit is (replicators +
            // loaded tokens) × 2, with 100 standing in for an unknown replicator count
            // (int.MaxValue). Every result is floored at 50. For example, 3 replicators and 10
            // tokens give 26, which is raised to 50; an unknown count with 10 tokens gives 220.
            var maxSlots = Source.RemoteConfiguration.MaximumSlots;
            if (maxSlots <= 0)
            {
                if (_NbReplicateurs != int.MaxValue)
                    maxSlots = _NbReplicateurs;
                else
                    maxSlots = 100;
                if (_LTokens != null)
                    maxSlots += _LTokens.Count;
                maxSlots *= 2;
            }
            if (maxSlots < 50)
                maxSlots = 50;
            // Slots are reallocated only when the computed limit differs from the current one.
            if (maxSlots != NbSlotsMaximum)
            {
                Logs.Info("# maximum autorisé de clients réseaux pour ce serveur : {0}", maxSlots);
                AllocateSlots(CoreTraitment, maxSlots);
            }
        }

        /// <summary>
        /// Crée une arborescence si elle n'existe pas
        /// </summary>
        private void CreateDirectory(string directoryName)
        {
            // An absolute Unix path keeps its leading separator as the starting prefix; any other
            // path starts from an empty prefix.
            var sub = directoryName.StartsWith(Path.DirectorySeparatorChar.ToString()) ? Path.DirectorySeparatorChar.ToString() : "";
            // Builds the path one level at a time, creating each missing directory. Empty parts
            // left by doubled or leading separators are skipped; an absolute Unix path keeps its
            // leading separator.
            foreach (string subDir in directoryName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar))
            {
                if (subDir != "")
                {
                    // A separator is inserted between parts, except before the first part or right
                    // after a root separator. For example, "/a/b" builds "/" then "/a" then
                    // "/a/b".
                    if (sub != "" && sub != Path.DirectorySeparatorChar.ToString())
                        sub += Path.DirectorySeparatorChar;
                    sub += subDir;
                    if (!Directory.Exists(sub))
                        Directory.CreateDirectory(sub);
                }
            }
        }

        /// <summary>
        /// Vérifie que les dossiers de travail sont bien là
        /// </summary>
        private void _CheckDirectoryStructures(string baseDir, params string[] directories)
        {
            // A base ending in the alternate separator gets the main one appended. Other bases are
            // joined as they are, so callers pass a base that already ends with a separator, as
            // ZonePath does once _config_LocalConfigChange has normalised it.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) && baseDir.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            foreach (var structure in directories)
            {
                // Alternate separators are converted, so entries such as "spool/umessage" become
                // nested directories on every platform.
                var path = (baseDir + structure).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                if (!Directory.Exists(path))
                    CreateDirectory(path);
            }
        }

        void _config_LocalConfigChange(RepConfig Source)
        {
            // A trailing separator is enforced because ZonePath is later joined by plain
            // concatenation, as in ZonePath + "debug", ZonePath + "testing" and ZonePath + "logs".
            if (!_config.ZonePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                _config.ZonePath += Path.DirectorySeparatorChar;
            _CheckDirectoryStructures(_config.ZonePath, "updates",
                                                        "logs",
                                                        "xfers",
                                                        "system",
                                                        "rrd",
                                                        "graphs",
                                                        "archives",
                                                        "backups",
                                                        "spool/umessage",
                                                        "op-errs",
                                                        "web-cache/medias/photos",
                                                        UpdateDir);
            _CheckDirectoryStructures(_config.TmpExePath, "updates");

            var logPath = Source.LogFile;
            // An empty log file setting falls back to the logs directory under the zone path,
            // which was created just above.
            if (logPath == "")
                logPath = Source.ZonePath + "logs";
            // The log system starts at DEBUG level; SetLogLevel then decides whether debug mode
            // and auto-flush are on.
            LogSystem.Init(logPath, LogLevel.DEBUG);
            SetLogLevel();

            SqlPool.MaxConcurrentConnect = _config.RemoteConfiguration.MaxSqlConnections;

            // Certificate errors are only logged. A host name of "auto" is replaced by the
            // lowercased host of the certificate owner, and a certificate without a private key is
            // rejected with an error after that replacement.
            if (_config.AutorityPEMFile != "")
            {
                try
                {
                    SetCertificate(_config.AutorityPEMFile, _config.P12Password);
                    if (Source.HostName == "auto")
                        Source.HostName = X509Utils.GetCertOwnerHost(ServiceCertificate).ToLower();
                    if (ServiceCertificate != null && ServiceCertificate.PrivateKey == null)
                        throw new Exception(LoadPack.Translate("Le certificat présenté ne comprend pas la clé privée associée !"));
                }
                catch (Exception E) { Logs.Error(E); }
            }
            else
                SetCertificate("", "");
            // The web service receives whatever certificate was set, including the one from the
            // empty-path call when no PEM file is configured.
            _IWebService.SetDefaultSSLCert(ServiceCertificate, false);

            if (!_config.MigrationIPv6)
            {
                if (_config.ListenAddress == "0.0.0.0")
                {
                    foreach (var ip in Dns.GetHostAddresses("localhost"))
                        if (ip.AddressFamily == AddressFamily.InterNetworkV6)
                        {
                            _config.ListenAddress = "::0 0.0.0.0";
                            break;
                        }
                }
                _config.MigrationIPv6 = true;
                SaveConfig();
            }


            // Old fallback master settings are folded into MasterAddresses, then cleared and
            // saved, so this conversion also runs only once.
            if (_config.LocalFallBackMasterRep != null && _config.LocalFallBackMasterRep.Host != "" ||
                _config.FallBackMasterRep != null && _config.FallBackMasterRep.Host != "")
            {
                // Plus besoin, on travaille via la nouvelle structure MasterAddresses
                var masterAdrs = _config.GetMasterAddressesList();
                _config.MasterAddresses = RepConfig.IntoMasterAddressesString(masterAdrs);
                _config.FallBackMasterRep = null;
                _config.LocalFallBackMasterRep = null;
                SaveConfig();
            }

            // The SQL pool's URL is reassigned only when its string form has changed.
            if (SqlPool.DbURL.ToString() != Source.SQLServerURL.ToString())
                SqlPool.DbURL = Source.SQLServerURL;
        }

        void _config_RemoteConfigChange(RepConfig Source, RepRemoteConfig OldConfig, DbConnection SqlConnection)
        {
            using (var tt = CreateTraitment(LString.From("Rechargement configuration")))
            {
                // Pool size and slot limit are updated first, because both depend directly on the
                // new remote values.
                SqlPool.MaxConcurrentConnect = Source.RemoteConfiguration.MaxSqlConnections;

                // MAJ nombre de clients maximum possibles
                SetMaximumSlots(Source);

                // The service identity combines the lowercased host name, the listen port and the
                // NUR of the licence keeper.
                _CurrentServiceState.ServiceID = new RepState.IDReplicateur(Source.HostName.ToLower(), Source.ListenPort, Environment.NUR);
                _CurrentServiceState.IsPropagating = RepState.PropagateWay.ANY;
                
                // The shop label defaults to the translated "unknown" text. When several rows
                // match, the last one read wins; a query failure is logged and leaves the default
                // in place.
                var MagName = LoadPack.Translate("Inconnu");
                if (Source.RemoteConfiguration.NoMagasin != "")
                {
                    using (tt.Doing("Rétribution des informations du magasin lié à ce service"))
                    {
                        try
                        {
                            var sdR = new SQLDirectReader(SqlConnection, string.Format("SELECT code_magasin, nom, ville FROM magasin WHERE no_magasin = '{0}'", StringSQL.AddSlash(_config.RemoteConfiguration.NoMagasin)));
                            sdR.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                            {
                                while (SqlDataResult.DataReader.Read())
                                {
                                    MagName = string.Format("{0} - {1} ({2})",
                                        SqlDataResult.DataReader.GetString(0),
                                        SqlDataResult.DataReader.GetString(1),
                                        SqlDataResult.DataReader.GetString(2));
                                }
                            };
                            sdR.Execute(tt);
                        }
                        catch (Exception E) { Logs.Warning(E); }
                    }

                }
                // Recopier la valeur dans la conf
                Source.RemoteConfiguration.InfoMagasin = MagName;
                if (Source.RemoteConfiguration.InfoMagasin != "")
                    Logs.Info("Magasin géré : {0}", Source.RemoteConfiguration.InfoMagasin);

                using (ContexteReplicateur ctx = new ContexteReplicateur(tt, CreateEnvironment(), SqlConnection))
                {
                    // Replicator parameters are reloaded inside a replication context built from
                    // the same SQL connection.
                    _ReloadRepParams(ctx);
                }

                if (Synchronoton != null)
                {
                    // A change to the zipping setting drops the current synchronisation
                    // connection.
                    if (Source.RemoteConfiguration.EnableZipping != OldConfig.EnableZipping)
                        Synchronoton.Disconnect(tt);
                }
                var maxOpDispatch = Source.RemoteConfiguration.MaxConcurrentOperationsDispatch;
                // Values below 1 are forced to 1 with a warning; for example, 0 becomes 1. A new
                // semaphore with every slot free then replaces the previous one.
                if (maxOpDispatch < 1)
                {
                    Logs.Warning("Le nombre d'opérations simultanées d'envoi maximales autorisées est de {0}, ce qui est impossible. Il est alors pris en compte à 1 mais nécessite un contrôle de vos paramètres !", maxOpDispatch);
                    maxOpDispatch = 1;
                }
                _DispatchOpMaxBlocker = new Semaphore(maxOpDispatch, maxOpDispatch);

                // The job runner is signalled, and the announced service is rebuilt from the
                // licence and the current configuration.
                Doenoton.SignalJob();

                _Announcer.Clean();
                _Announcer.AddService(Licence, Config);
            }
        }

        /// <summary>
        /// Counts the rows of rep_replicateur into _NbReplicateurs. On failure it stores
        /// int.MaxValue, so SetMaximumSlots falls back to 100, and rethrows.
        /// </summary>
        private void CountReplicateurs(ProgressTraitment TraitmentCount, DbConnection SqlConnection)
        {
            using (TraitmentCount.Doing("Comptage des services de réplication du schéma"))
            {
                try
                {
                    var SqlReadCount = new SQLDirectReader(SqlConnection, "SELECT count(*) FROM rep_replicateur");
                    SqlReadCount.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                    {
                        while (SqlDataResult.DataReader.Read())
                        {
                            Reader.CancelCheck();
                            _NbReplicateurs = SqlDataResult.DataReader.GetInt32(0);
                            TraitmentCount.Logs.Info("{0} services de réplication trouvés dans la chaîne de réplication.", _NbReplicateurs);
                        }
                    };
                    SqlReadCount.Execute(TraitmentCount);
                }
                catch
                {
                    _NbReplicateurs = int.MaxValue;
                    throw;
                }
            }
        }

        internal void ReloadRemoteConf(ProgressTraitment tt, DbConnection SqlConnection)
        {
            using (tt.Doing("Rechargement de la configuration distante"))
            {
                // The remote configuration currently in place is captured before it is replaced,
                // and passed to ApplyRemoteChanges as the previous configuration.
                var conf = _config.RemoteConfiguration;
                // This call sits outside the try, so a counting failure leaves ReloadRemoteConf
                // before the configuration is read or applied.
                CountReplicateurs(tt, SqlConnection);
                try
                {
                    RepRemoteConfig rconf = null;
                    // The row is chosen by this host name and listen port. Rows with an empty
                    // repconf are skipped, and when several rows qualify the last one read wins.
                    var SqlRead = new SQLDirectReader(SqlConnection, "SELECT repconf, no_magasin FROM rep_replicateur WHERE url = '" + StringSQL.AddSlash(_config.HostName) + "' AND port = '" + _config.ListenPort.ToString() + "'");
                    SqlRead.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                    {
                        while (SqlDataResult.DataReader.Read())
                        {
                            string SQLString = SqlDataResult.DataReader.GetString(0);
                            if (SQLString.Length > 0)
                            {
                                using (StringReader SR = new StringReader(SQLString))
                                {
                                    try
                                    {
                                        XmlSerializer serializeur = new XmlSerializer(typeof(RepRemoteConfig));
                                        rconf = (RepRemoteConfig)serializeur.Deserialize(SR);
                                        // The shop number is taken from its own column and
                                        // overrides whatever value the deserialised XML held.
                                        rconf.NoMagasin = SqlDataResult.DataReader.GetString(1);
                                    }
                                    finally
                                    {
                                        SR.Close();
                                    }
                                }
                            }
                        }
                    };
                    SqlRead.Execute(tt);
                    // When no usable row exists, the local remote configuration is kept and only
                    // its reconnect wait is set to 30.
                    if (rconf == null)
                    {
                        _config.RemoteConfiguration.SyncReconnectWait = 30;
                        Logs.Warning("Configuration distante non trouvée, utilisation de la configuration locale");
                    }
                    else
                    {
                        _config.RemoteConfiguration = rconf;
                        UseNameResolution = rconf.UseNameResolution;
                    }
                }
                catch (Exception E)
                {
                    Logs.Error(E);
                    Logs.Warning("Impossible de rétribuer configuration distante, utilisation de la configuration locale");
                }
                finally
                {
                    // Runs in every case where the count succeeded, including after a failed read,
                    // so the current remote configuration is always applied against the previous
                    // one.
                    _config.ApplyRemoteChanges(SqlConnection, conf);
                }
            }

        }
    }
}
