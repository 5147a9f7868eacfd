/*
 * Exchanges data with a remote licence server over HTTP and applies the results to the local
 * daemon and its database. SignalUsing drives one round. It gathers host, runtime, database and
 * licence details and sends them as a query string. It parses the XML reply into actions,
 * definition-file revisions and parameter values. It then runs the actions and stores newer
 * definitions and parameters through a pooled connection. SaveParamsFromFile applies the same
 * "files" and "params" sections from a local XML file. Each server reply carries a salt that is
 * kept in _NextSignalSalt and sent with the next request, so requests run one after another on the
 * shared WebClient.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using System.Xml;
using System.Data.Common;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using logger;
using NetworkLayer.Utilitaires;
using RepClient;
using Constantes = RepClient.Constantes;
using RepGestionBase;
using RepGestionBase.Utilitaire.IMessage;
using RepGestionSQL;
using norteRo.Metier.BaseSetup;
using norroZo;
using norroZo.IMail;
using norroZo.Parametre;
using TemplateObjet.ParamsControl;
using IOLicence;
using RepCommon.Utilitaires;
using LoadResources;
using TemplateObjet;
using TemplateObjet.API;

namespace RepDaemon.Utilitaires
{
    /// <summary>
    /// Each instance serves one parent daemon and keeps the web client, the pending salt and the
    /// parameter set shared by all exchanges.
    /// </summary>
    internal class MagLicenceExchanger
    {
        /// <summary>
        /// Parameter set passed to MetierParametre.LoadFromRepMagasin each time the store
        /// parameters are loaded.
        /// </summary>
        ParamsSet _ParamSet;

        /// <summary>
        /// Supplies the SQL pool, configuration, licence, logs and internal values that every
        /// method reads or writes.
        /// </summary>
        RepDaemon _ParentDaemon;

        /// <summary>
        /// Created lazily by SignalUsing or SendParams and then reused by every later request. Its
        /// QueryString persists between calls, which is why it is reset after each GET.
        /// </summary>
        WebClient _SignalClient;

        /// <summary>
        /// Salt from the latest server reply, sent back with the next request. It is empty until
        /// the first reply, and SignalUsing only pushes parameters once it is non-empty.
        /// </summary>
        string _NextSignalSalt = string.Empty;

        /// <summary>
        /// Static, so it is shared by all instances. It starts at an early fixed value, so the
        /// first round after start sees more than 12 hours elapsed and sends revisions of 0.
        /// Resetting it to that value makes the next round do the same.
        /// </summary>
        static DateTime _DateForceReload = new DateTime(2010, 1, 1);

        /// <summary>
        /// Adresse du serveur de licences.
        /// </summary>
        public static string ServerURL = "https://licence-server.example/licence-validation/";

        #region Constructor

        /// <summary>
        /// Only stores the two references; no network or database work happens until a method is
        /// called.
        /// </summary>
        public MagLicenceExchanger(RepDaemon ParentDaemon, ParamsSet ParamSet)
        {
            _ParentDaemon = ParentDaemon;
            _ParamSet = ParamSet;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Applies the "files" and "params" sections of an XML file shaped like a server reply,
        /// using one pooled connection. Definitions are saved as they are read. Parameters are set
        /// on magParams and saved only if at least one value was accepted. The revisions read from
        /// the file are then recorded so the next signal reports them.
        /// </summary>
        public void SaveParamsFromFile(ProgressTraitment tt, string FileName)
        {
            // -1 marks that no files section was read, so LicSignalRevision is written at the end
            // only when the file carried one.
            int newLicRevision = -1;
            int newParamsRevision = 0;
            int parametersUpdated = 0;
            DbConnection conn = null;
            try
            {
                // Waits up to 5000 for a pooled connection. The finally block returns it to the
                // pool even when parsing or saving throws.
                conn = _ParentDaemon.SqlPool.GetConnection(tt, 5000);
                ContexteReplicateur ctx = new ContexteReplicateur(tt, _ParentDaemon.CreateEnvironment(), conn);
                // May be null. In that case both the files and params sections are stepped over
                // without being applied.
                MetierParametre magParams = MetierParametre.LoadFromRepMagasin(ctx, _ParentDaemon.Licence, _ParamSet, _ParentDaemon.Config.RemoteConfiguration.NoMagasin);

                using (FileStream con = File.Open(FileName, FileMode.Open))
                using (XmlReader rdr = XmlReader.Create(con))
                {
                    // Positions the outer reader on the response element; Reader then covers only
                    // that subtree.
                    rdr.ReadToDescendant("response");
                    using (XmlReader Reader = rdr.ReadSubtree())
                    {
                        // The first Read lands on the response element at depth 0, and the second
                        // moves to its first child, so the loop starts among the depth 1 children.
                        Reader.Read();
                        Reader.Read();
                        while (!Reader.EOF)
                        {
                            // Nodes below the top-level children are skipped one step per
                            // iteration until the reader is back at depth 1.
                            if (Reader.Depth > 1) Reader.Read();
                            // Only element children of response are dispatched by name.
                            // Whitespace, text and closing tags fall through to the end-element
                            // check or to the next iteration.
                            if (Reader.Depth == 1 && Reader.NodeType == XmlNodeType.Element)
                            {
                                switch (Reader.Name)
                                {
                                    case "files":
                                        if (magParams != null)
                                        {
                                            // The first attribute of files holds the revision.
                                            // int.Parse throws on a non-numeric value, which
                                            // aborts the whole import while the finally still
                                            // releases the connection.
                                            Reader.MoveToNextAttribute();
                                            newLicRevision = int.Parse(Reader.Value);
                                            // The helper consumes the file entries itself, so the
                                            // break skips the extra Read used when magParams is
                                            // null.
                                            _UpdateDefinitionsFromFile(ctx, Reader);
                                            break;
                                        }
                                        // Without parameters the section element is stepped over
                                        // by one Read; its children are then skipped by the depth
                                        // rule above.
                                        Reader.Read();
                                    break;

                                    case "params":
                                        if (magParams != null)
                                        {
                                            Reader.MoveToNextAttribute();
                                            newParamsRevision = int.Parse(Reader.Value);
                                            // Receives the number of parameters whose value
                                            // _SetParam accepted, not the number present in the
                                            // file.
                                            parametersUpdated = _SaveParamsFromXml(ctx, Reader, magParams);
                                            break;
                                        }
                                        Reader.Read();
                                    break;

                                    default:
                                        Reader.Read();
                                    break;
                                }
                            }
                            // Closing tags are consumed here so the loop does not stop on them and
                            // always makes progress.
                            if (Reader.NodeType == XmlNodeType.EndElement)
                                Reader.ReadEndElement();
                        }
                    }
                }

                // Saving, recording the revision and reloading happen only when a value changed. A
                // params section whose values were all rejected leaves the stored revision
                // untouched.
                if (parametersUpdated > 0)
                {
                    magParams.Sauvegarde(ctx);
                    _ParentDaemon.SetInternalValue(ctx, InternalDataTypes.ParamsSignalRevision, newParamsRevision.ToString());
                    _ParentDaemon.Logs.Info("Mise à jour de {0} paramètre(s) réussie", parametersUpdated.ToString());

                    //Déclencher le rechargement desparamètres de la réplication
                    _ParentDaemon._ReloadRepParams(ctx, null);
                }
                // Written even when the files section held no entries, as long as its revision
                // attribute was read.
                if (newLicRevision >= 0)
                    _ParentDaemon.SetInternalValue(ctx, InternalDataTypes.LicSignalRevision, newLicRevision.ToString());
            }
            finally
            {
                // Returns the connection to the pool; skipped only when GetConnection itself
                // failed.
                if (conn != null)
                    _ParentDaemon.SqlPool.Delock(conn);
            }
        }

        /// <summary>
        /// Runs one signalling round and handles its reply. AutoCorrection is passed by reference:
        /// when the licence is not authorized and the flag is true, a GetLatestLicence action is
        /// forced first and the flag is cleared. loop counts the nested rounds started by
        /// ForceReload actions.
        /// </summary>
        public void SignalUsing(ProgressTraitment tt, ref bool AutoCorrection, int loop = 0)
        {
            // Checked before the try. A direct call with loop over 100 throws to the caller. When
            // reached through ForceReload recursion, the exception lands inside the calling
            // round's try and is logged there as a warning.
            if (loop > 100)
                throw new Exception("Le serveur de licences semble rencontrer des difficultés d'authentification.");

            //On teste si un signalement est en cours
            if (_SignalClient != null && _SignalClient.IsBusy) return;

            ULog log = _ParentDaemon.Logs;
            using (tt.Doing("Contact du serveur de licence"))
            {
                try
                {
                    // Without an environment or a positive NUR there is nothing to report, so no
                    // request is sent.
                    if (_ParentDaemon.Environment == null || _ParentDaemon.Environment.NUR <= 0) return;

                    // Database type and version are optional; any failure reading them leaves the
                    // string empty.
                    string sgbdVersion = string.Empty;
                    try
                    {
                        if (_ParentDaemon.SqlPool.VersionSGBDM != null && _ParentDaemon.SqlPool.VersionSGBDM.Major > 0)
                            sgbdVersion = EnumDescription.ReturnDescription(_ParentDaemon.SqlPool.TypeBase) + " " + _ParentDaemon.SqlPool.VersionSGBDM.ToString();
                    }
                    catch { }

                    string lastError = "";
                    // The synchronizer's last connection error is sent with the signal, or an
                    // empty string when there is no synchronizer.
                    RepSynchro rs = _ParentDaemon.Synchronoton;
                    if (rs != null) lastError = rs.LastConnectError;

                    Type type;
                    MethodInfo method;
                    string frameworkVersion = "";
                    // Detects the Mono runtime through reflection on its non-public static
                    // display-name method; on other runtimes RepStream supplies the framework
                    // version.
                    if ((type = typeof(object).Assembly.GetType("Mono.Runtime")) != null && (method = type.GetMethod("GetDisplayName", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.ExactBinding | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null)) != null)
                        frameworkVersion = "Mono " + (string)method.Invoke(null, null) + Environment.Version.ToString();
                    else frameworkVersion = RepStream.GetFrameworkVersion();

                    // Exports only the certificate itself (X509ContentType.Cert) and sends it
                    // base64 encoded; it stays empty without a service certificate.
                    string cert64 = string.Empty;
                    if (_ParentDaemon.ServiceCertificate != null)
                        cert64 = Convert.ToBase64String(_ParentDaemon.ServiceCertificate.Export(X509ContentType.Cert));

                    // These defaults are sent when the database is unreachable or the daemon is
                    // not TLR: zero stores and revisions of -1.
                    int nbMags = 0;
                    long deviceRev = -1, paramRev = -1;
                    MetierParametre magParams = null;
                    try
                    {
                        // The whole block is best effort. Any failure leaves nbMags at 0, the
                        // revisions at -1 and magParams null, and a null magParams makes the files
                        // and params sections of the reply ignored.
                        if (_ParentDaemon.SqlPool.Connected)
                        {
                            DbConnection conn = null;
                            try
                            {
                                conn = _ParentDaemon.SqlPool.GetConnection(tt, 5000);
                                ContexteReplicateur ctx = new ContexteReplicateur(tt, _ParentDaemon.CreateEnvironment(), conn);
                                SQLDirectReader rdr;
                                (rdr = new SQLDirectReader(conn, "SELECT COUNT(*) FROM magasin WHERE quarantaine = 0")).DatasTraitment += (sqlReader, SqlDataResult) =>
                                    {
                                        // The query returns a single row holding the count of
                                        // stores whose quarantaine is 0.
                                        if (SqlDataResult.DataReader.Read())
                                            nbMags = SqlDataResult.DataReader.GetInt32(0);
                                    };
                                rdr.Execute(ctx.ProgressTraitment);
                                if (_ParentDaemon.IsTLR)
                                {
                                    // deviceRev is read from ParamsSignalRevision and paramRev
                                    // from LicSignalRevision, and both are passed in those
                                    // positions to RepSignalArgs. A missing value counts as "0"; a
                                    // non-numeric one throws and is swallowed by the catch below.
                                    deviceRev = long.Parse(_ParentDaemon.GetInternalValue(InternalDataTypes.ParamsSignalRevision, "0"));
                                    paramRev = long.Parse(_ParentDaemon.GetInternalValue(InternalDataTypes.LicSignalRevision, "0"));
                                    // A stored ParamsSignalRevision of -99 means local parameters
                                    // must be pushed first. This waits until a salt is known. On
                                    // success the stored value becomes 0 and 0 is sent.
                                    if (deviceRev == -99 && this._NextSignalSalt != string.Empty)
                                        if (this.SendParams(ctx))
                                        {
                                            _ParentDaemon.SetInternalValue(ctx, InternalDataTypes.ParamsSignalRevision, "0");
                                            deviceRev = 0;
                                        }
                                }
                                // Loaded only when the pool is connected, so it stays null
                                // otherwise.
                                magParams = MetierParametre.LoadFromRepMagasin(ctx, _ParentDaemon.Licence, _ParamSet, _ParentDaemon.Config.RemoteConfiguration.NoMagasin);
                            }
                            finally
                            {
                                if (conn != null)
                                    _ParentDaemon.SqlPool.Delock(conn);
                            }
                        }
                    }
                    catch { }

                    //Tous les 12h, on force un recharge des fichiers et des paramètres
                    if ((DateTime.UtcNow - _DateForceReload).TotalHours >= 12) {
                        // Revisions of 0 ask the server to resend every file and parameter,
                        // overriding the values read above, including -1. Example: the first round
                        // after start finds _DateForceReload far in the past, sends 0 and 0, and
                        // restarts the 12-hour timer.
                        deviceRev = 0;
                        paramRev = 0;
                        _DateForceReload = DateTime.UtcNow;
                    }

                    // Argument order must match the RepSignalArgs constructor; the last two are
                    // the revisions computed above.
                    var reqArgs = new RepSignalArgs(_ParentDaemon.Licence.LicenceID,
                                     Convert.ToString(_ParentDaemon.Environment.NUR),
                                     _ParentDaemon.Licence.LicenceMD5,
                                     _ParentDaemon.Licence.Passphrase,
                                     _ParentDaemon.IsTLR,
                                     LoadResources.LoadPack.ProductVersion.ToString(),
                                     Environment.MachineName,
                                     _ParentDaemon.Config.StdListenPort.ToString(),
                                     VersionOs.NameOs(Environment.OSVersion),
                                     frameworkVersion,
                                     sgbdVersion,
                                     lastError,
                                     cert64,
                                     nbMags,
                                     _ParentDaemon.NbConnexionsTA,
                                     deviceRev,
                                     paramRev
                                     );

                    //Variables de retour
                    List<int> actions = null;
                    // Both stay null when the reply has no such section; the later checks treat
                    // null and empty the same way.
                    Dictionary<string, long> revsFiles = null;
                    Dictionary<string, string> revsParams = null;
                    int newLicRevision = 0;
                    int newParamsRevision = 0;

                    // Created once with UTF-8 encoding and reused by SendParams, _UpdateInfos,
                    // GetLatestLicence, GetNextMessage and _UpdateDefinitions.
                    if (_SignalClient == null) {
                        _SignalClient = new CookieAwareWebClient();
                        _SignalClient.Encoding = Encoding.UTF8;
                    }

                    var cl = _SignalClient;

                    // Reapplied on every round, so a proxy set in the configuration is used from
                    // this round on.
                    if (_ParentDaemon.Config.Proxy != null)
                        cl.Proxy = _ParentDaemon.Config.Proxy.CreateProxyFromURL();

                    // Any failure while setting the no-cache policy is ignored, and the request
                    // proceeds with the client's default caching.
                    try
                    {
                        cl.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);
                    }
                    catch { }

                    // The check arguments, including the current salt, go into the query string;
                    // OpenRead then issues a GET carrying them.
                    cl.QueryString = reqArgs.GetCheckArgs(this._NextSignalSalt);

                    //Lancer un signalement pour obtenir les actions les plus urgentes
                    using (XmlReader rdr = XmlReader.Create(cl.OpenRead(ServerURL), new XmlReaderSettings() { CloseInput = true }))
                    {
                        // Uses the same traversal as SaveParamsFromFile: skip deeper nodes,
                        // dispatch depth 1 elements by name and consume closing tags.
                        rdr.ReadToDescendant("response");
                        using (XmlReader Reader = rdr.ReadSubtree())
                        {
                            Reader.Read();
                            Reader.Read();
                            while (!Reader.EOF)
                            {
                                if (Reader.Depth > 1) Reader.Read();
                                if (Reader.Depth == 1 && Reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (Reader.Name)
                                    {
                                        case "actions":
                                            //On reçoit des demandes d'actions prioritaires, récupération dans un dico
                                            using (XmlReader subRd = rdr.ReadSubtree())
                                            {
                                                // Every following action element is read as an
                                                // integer. A ForceReload action resets the reload
                                                // timer, so the recursive round it triggers sends
                                                // revisions of 0.
                                                actions = _GetActionsFromXml(subRd);
                                                if (actions.Contains((int)SignalResponses.ForceReload))
                                                    _DateForceReload = new DateTime(2010, 1, 1);
                                            }
                                        break;

                                        case "files":
                                            //On reçoit des informations de définitions à jour, récupération dans un dico
                                            if (magParams != null)
                                            {
                                                // The first attribute of files holds the definitions
                                                // revision; int.Parse throws on a non-numeric value
                                                // and ends the round through the outer catch.
                                                Reader.MoveToNextAttribute();
                                                newLicRevision = int.Parse(Reader.Value);
                                                // Only collects uid-to-revision pairs. Downloading
                                                // waits until all actions have run.
                                                revsFiles = _GetFilesRevsFromXml(Reader);
                                                break;
                                            }
                                            Reader.Read();
                                        break;

                                        case "params":
                                            //On reçoit des informations de paramètres à jour, récupération dans un dico
                                            if (magParams != null)
                                            {
                                                Reader.MoveToNextAttribute();
                                                newParamsRevision = int.Parse(Reader.Value);
                                                // Values are only collected here; _SetParam checks
                                                // and applies them later. A parse failure yields
                                                // null and is logged as a warning.
                                                revsParams = _LoadParamsFromXml(Reader, magParams);
                                                break;
                                            }
                                            Reader.Read();
                                        break;

                                        case "salt":
                                            // Stored at once, so every request made later in this
                                            // round uses the new salt.
                                            _NextSignalSalt = rdr.ReadElementContentAsString();
                                        break;

                                        default:
                                            Reader.Read();
                                        break;
                                    }
                                }
                                if (Reader.NodeType == XmlNodeType.EndElement)
                                    Reader.ReadEndElement();
                            }
                        }
                    }
                    // Cleared so the later UploadValues and DownloadFile calls do not carry the
                    // check arguments.
                    cl.QueryString = new NameValueCollection();

                    //Prise en compte des actions prioritaires
                    if (!_ParentDaemon.LicenceAuthorized & AutoCorrection)
                    {
                        // The licence is unauthorized and correction is allowed. GetLatestLicence
                        // is moved to the front, with any copy removed first, so a new licence is
                        // fetched before other actions. Example: a reply of [ContactInfosAccepted,
                        // GetLatestLicence] becomes [GetLatestLicence, ContactInfosAccepted].
                        if (actions == null)
                            actions = new List<int>();
                        if (actions.Contains((int)SignalResponses.GetLatestLicence))
                            actions.Remove((int)SignalResponses.GetLatestLicence);
                        actions.Insert(0, (int)SignalResponses.GetLatestLicence);
                    }
                    // Actions run in received order; a throwing action stops the rest and skips
                    // the updates below.
                    if (actions != null && actions.Count > 0)
                    {
                        foreach (var act in actions)
                        {
                            switch (act)
                            {
                                // Flags the licence as disallowed, deletes keeper.xml from the
                                // licence path and kicks every session type. The remaining actions
                                // still run.
                                case (int)SignalResponses.Disallow:
                                    log.Critical("La licence d'utilisation du logiciel semble erronée. Contactez votre revendeur pour obtenir une nouvelle copie.");
                                    _ParentDaemon.LicenceDisallowed = true;
                                    File.Delete(_ParentDaemon.Config.LicencePath + "keeper.xml");
                                    _ParentDaemon.AdministrativeKick(tt, Constantes.RepBrokeReason.CloseByExit, SessionType.Tous);
                                break;

                                // Starts a new round at once and returns. The rest of this round
                                // is abandoned, including the pending file and parameter updates.
                                case (int)SignalResponses.ForceReload:
                                    SignalUsing(tt, ref AutoCorrection, ++loop);
                                    return;

                                // -1 is the server's error code for the signal; it is only logged.
                                case -1:
                                    log.Warning("Erreur lors du signalement du service de réplication.");
                                break;

                                case (int)SignalResponses.ContactInfosAccepted:
                                    // Posts the contact information, which may in turn trigger a
                                    // licence download.
                                    _UpdateInfos(tt, reqArgs);
                                break;

                                // Only a TLR daemon with no database synchronization in progress
                                // fetches messages; otherwise continue moves on to the next
                                // action.
                                case (int)SignalResponses.HaveMessage:
                                    //TLR Seulement
                                    if (!_ParentDaemon.IsTLR || _ParentDaemon.SyncInProgress != RepDaemon.SyncBddStep.None)
                                        continue;
                                    GetNextMessage(tt, reqArgs);
                                break;

                                case (int)SignalResponses.GetLatestLicence:
                                    // Cleared before the download so later rounds do not force the
                                    // action again. GetLatestLicence throws on failure, and the
                                    // outer catch logs it, skipping the remaining actions and
                                    // updates.
                                    AutoCorrection = false;
                                    GetLatestLicence(tt, reqArgs);
                                    // Loads the licence again after GetLatestLicence, which has
                                    // already loaded it itself.
                                    _ParentDaemon.LoadLicence(tt);
                                break;

                                default:
                                break;
                            }
                        }
                    }

                    //Si on a reçu des mises à jour, les appliquer
                    if ((revsParams != null && revsParams.Count > 0) || (revsFiles != null && revsFiles.Count > 0))
                    {
                        // A fresh connection is taken only when either dictionary has entries, and
                        // it is always released in the finally block.
                        DbConnection conn = null;
                        try
                        {
                            conn = _ParentDaemon.SqlPool.GetConnection(tt, 5000);
                            ContexteReplicateur ctx = new ContexteReplicateur(tt, _ParentDaemon.CreateEnvironment(), conn);
                            if (revsFiles != null && revsFiles.Count > 0)
                            {
                                //Lister nos définitions actuelles
                                Dictionary<string, MetierDefinitions.FileDescriptor> localFileDic = MetierDefinitions.ListAllFilesByUID(ctx);

                                //Sum and substract, pour ne pas download ce qui est déjà updated :
                                Dictionary<string, long> filesTodownload = new Dictionary<string, long>();
                                // Keeps entries that are missing locally or have a newer remote
                                // revision. Example: local 5 and remote 7 is downloaded; local 7
                                // and remote 7 is skipped.
                                foreach (var kvp in revsFiles)
                                {
                                    if (!localFileDic.ContainsKey(kvp.Key) || localFileDic[kvp.Key].Revision < kvp.Value)
                                        if (!filesTodownload.ContainsKey(kvp.Key))
                                            filesTodownload.Add(kvp.Key, kvp.Value);
                                }
                                // The received revision is recorded in both branches, so the
                                // server sees this revision as applied on the next signal.
                                if (filesTodownload.Count > 0)
                                {
                                    _ParentDaemon.Logs.Info("Mise à jour de {0}", filesTodownload.Count.ToString());
                                    this._UpdateDefinitions(ctx, reqArgs, filesTodownload, localFileDic);
                                    _ParentDaemon.SetInternalValue(ctx, InternalDataTypes.LicSignalRevision, newLicRevision.ToString());
                                }
                                else
                                {
                                    _ParentDaemon.SetInternalValue(ctx, InternalDataTypes.LicSignalRevision, newLicRevision.ToString());
                                }
                            }
                            if (revsParams != null && revsParams.Count > 0)
                            {
                                // The value returned by _SaveParamsFromDictionnary is not used.
                                // The save, the revision and the log below depend only on the
                                // dictionary being non-empty, and the log counts values received,
                                // not values accepted.
                                _SaveParamsFromDictionnary(ctx, revsParams, magParams);
                                magParams.Sauvegarde(ctx);

                                _ParentDaemon.SetInternalValue(ctx, InternalDataTypes.ParamsSignalRevision, newParamsRevision.ToString());
                                _ParentDaemon.Logs.Info("Mise à jour de {0} paramètre(s) réussie", revsParams.Count.ToString());

                                // Reloads the replication parameters so the saved values take
                                // effect.
                                _ParentDaemon._ReloadRepParams(ctx, null);
                            }
                        }
                        finally
                        {
                            if (conn != null)
                                _ParentDaemon.SqlPool.Delock(conn);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the round is only logged as a warning, including network, XML
                    // and action errors; a salt received earlier in the round is kept.
                    log.Warning(ex);
                }
            }
        }

        public void SendDatabaseOnProxy(string FileName, int StartFrom = 0)
        {
        }

        /// <summary>
        /// Posts the store's RemoteSignal parameters that differ from their defaults as a JSON
        /// object. Returns true only when the reply is "ok:&lt;salt&gt;", compared without case;
        /// any exception gives false. Called from SignalUsing after a -99 revision.
        /// </summary>
        public bool SendParams(ContexteMetier Contexte)
        {
            try {
                // Récupération des paramètres du REPLICATEUR
                var magParams = MetierParametre.LoadFromRepMagasin(Contexte, _ParentDaemon.Licence, _ParamSet, _ParentDaemon.Config.RemoteConfiguration.NoMagasin);

                // Création du JSON
                StringBuilder paramsJson = new StringBuilder(); 

                // Example: parameters A=1 and B=x produce {"A" : "1","B" : "x"} once the trailing
                // comma is removed. With no differing parameter the result is {}, because the
                // length check skips the removal.
                paramsJson.Append("{");
                foreach (Param param in magParams.Set.Ordered)
                {
                    // Sélection des paramètres stockés dans le RepMagasin
                    if (param.SaveMethod == ParamLocation.RemoteSignal)
                    {
                        // Ajout du paramètre si différent de la valeur par défaut
                        string paramValue = magParams.GetString(param.Name);
                        string defaultValue = param.DefaultValue.ToString();
                        // Definition parameters are compared by their simple UID, so a difference
                        // only in extended info does not count as a change.
                        if (param.Type == ParamType.ParameterInfoDef) {
                            paramValue = FormatString.SimpleUID(paramValue);
                            defaultValue = FormatString.SimpleUID(defaultValue);
                        }

                        if (paramValue != defaultValue)
                            paramsJson.AppendFormat(@"{0}{1}{0} : {0}{2}{0}," ,@"""", param.Name, paramValue);
                    }
                }

                // Suppression de la dernière virgule dans le format JSON
                if (paramsJson.Length > 1)
                    paramsJson.Remove(paramsJson.Length - 1, 1);

                paramsJson.Append("}");

                // Envoi du Json au serveur
                if (_SignalClient == null) {
                    _SignalClient = new CookieAwareWebClient();
                    _SignalClient.Encoding = Encoding.UTF8;
                }
                
                // Sent as a form POST with the JSON, licence identity, salt, NUR and passphrase;
                // the text reply is split on ':'.
                string response = Encoding.UTF8.GetString(_SignalClient.UploadValues(ServerURL, "POST",
                    RepSignalArgs.GetSendParamsArgs(paramsJson.ToString(), _ParentDaemon.Licence.LicenceID, this._NextSignalSalt, Convert.ToString(_ParentDaemon.Environment.NUR), _ParentDaemon.Licence.Passphrase)));

                var responseArr = response.Split(':');
                // The salt is updated whenever the reply has a second part, even when the status
                // is not ok.
                if (responseArr.Length > 1) {
                    _NextSignalSalt = responseArr[1];

                    if (responseArr[0].ToLower() == "ok")
                        return true;
                    return false;
                }
                return false;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Downloads definitions for the uids in RevsByUidToDownload and removes each uid from the
        /// caller's dictionary as it is handled. Requests repeat until the dictionary is empty or
        /// loopCount reaches 20. currentDefs is listed from the database when the caller does not
        /// pass it.
        /// </summary>
        void _UpdateDefinitions(ContexteMetier Contexte, RepSignalArgs reqArgs, Dictionary<string, long> RevsByUidToDownload, Dictionary<string, MetierDefinitions.FileDescriptor> currentDefs = null)
        {
            if (currentDefs == null)
                currentDefs = MetierDefinitions.ListAllFilesByUID(Contexte);
            // Si un transfert ne se termine pas convenablement, il pourra être tenté avec une taille inférieure.
            int qm = 8388608;
            int loopCount = 0;
            // A failed request that removed no uid counts twice, once in the catch and once in the
            // unchanged-count check, so about ten such failures end the loop.
            while (loopCount < 20 && RevsByUidToDownload.Count > 0)
            {
                int preActCount = RevsByUidToDownload.Count;
                try
                {
                    StringBuilder idsBuilder = new StringBuilder();
                    idsBuilder.Append("[");
                    bool first = true;
                    // The array is built from the dictionary values, the revisions, each quoted.
                    // Example: revisions 3 and 5 give ["3", "5"].
                    foreach (var fileRev in RevsByUidToDownload.Values) {
                        if (!first) idsBuilder.Append(", ");
                        idsBuilder.AppendFormat("\"{0}\"", fileRev.ToString());
                        first = false;
                    }
                    idsBuilder.Append("]");

                    // The query string carries the salt, the array and the size; OpenRead then
                    // sends them as a GET.
                    _SignalClient.QueryString = reqArgs.GetFilesArgs(this._NextSignalSalt, idsBuilder.ToString(), qm.ToString());

                    using (XmlReader rdr = XmlReader.Create(_SignalClient.OpenRead(ServerURL), new XmlReaderSettings() { CloseInput = true }))
                    {
                        rdr.ReadToDescendant("files");
                        using (XmlReader Reader = rdr.ReadSubtree())
                        {
                            while (Reader.Read())
                            {
                                // Only depth 1 file elements are imported; each holds its uid in
                                // the first attribute and the definition as content.
                                if (Reader.Depth == 1 && Reader.NodeType == XmlNodeType.Element && Reader.Name == "file")
                                {
                                    string uid = "";
                                    try
                                    {
                                        Reader.MoveToNextAttribute();
                                        uid = Reader.Value;
                                        Reader.MoveToContent();
                                        string def = Reader.ReadElementContentAsString();
                                        MetierDefinitions.FileDescriptor fd = MetierDefinitions.ResolveFileDescription(def);
                                        // A descriptor with an empty UID is not saved, but its uid
                                        // is still removed below.
                                        if (fd.UID != "")
                                        {
                                            MetierDefinitions imp;
                                            // An existing definition is loaded and overwritten;
                                            // otherwise a new one is created. Either way it is
                                            // saved as protected with the requested revision.
                                            if (currentDefs.ContainsKey(uid))
                                                imp = MetierDefinitions.LoadFromDefinitions(Contexte, uid);
                                            else
                                                imp = new MetierDefinitions();
                                            imp.SetDefinitionsFileDescriptor(fd);
                                            imp.SetDefinitionsDef(def);
                                            imp.SetDefinitionsIsProtected(true);
                                            // Convert.ToInt32 throws when the revision exceeds the
                                            // int range; the catch logs it as an import error for
                                            // that uid.
                                            imp.SetDefinitionsRevision(Convert.ToInt32(RevsByUidToDownload[uid]));
                                            imp.Sauvegarde(Contexte, false);
                                        }
                                    }
                                    catch
                                    {
                                        if (uid != "")
                                            _ParentDaemon.Logs.Warning("Erreur lors de l'importation de la définition '{0}'", uid);
                                    }
                                    // Removed even after a failed import, so a bad definition is
                                    // not requested again within this call.
                                    if (uid != "")
                                        RevsByUidToDownload.Remove(uid);
                                }
                            }
                        }
                    }
                    // Cleared so later POSTs on the shared client do not carry the files
                    // arguments.
                    _SignalClient.QueryString = new NameValueCollection();
                }
                catch
                {
                    if (qm > 1024)
                        qm /= 2;
                    loopCount++;
                }
                if (RevsByUidToDownload.Count == preActCount)
                    loopCount++;
            }
        }

        /// <summary>
        /// Imports the definition entries that follow a files element, whose children carry a uid
        /// attribute, a revision attribute and the definition as content. Each valid one is saved
        /// as protected. Reading stops at the first node not at depth 2, leaving the caller's loop
        /// there.
        /// </summary>
        void _UpdateDefinitionsFromFile(ContexteMetier Contexte, XmlReader DataReader)
        {
            Dictionary<string, MetierDefinitions.FileDescriptor> currentDefs = MetierDefinitions.ListAllFilesByUID(Contexte);

            // Moves from the files element to its first child.
            DataReader.Read();
            while (DataReader.Depth == 2)
            {
                string uid = "";
                try
                {
                    // Attribute order is fixed: the uid comes first and the revision second.
                    DataReader.MoveToNextAttribute();
                    uid = DataReader.Value;
                    DataReader.MoveToNextAttribute();
                    string revision = DataReader.Value;
                    DataReader.MoveToContent();
                    string def = DataReader.ReadElementContentAsString();
                    MetierDefinitions.FileDescriptor fd = MetierDefinitions.ResolveFileDescription(def);
                    if (fd.UID != "")
                    {
                        MetierDefinitions imp;
                        if (currentDefs.ContainsKey(uid))
                            imp = MetierDefinitions.LoadFromDefinitions(Contexte, uid);
                        else
                            imp = new MetierDefinitions();
                        imp.SetDefinitionsFileDescriptor(fd);
                        imp.SetDefinitionsDef(def);
                        // int.Parse throws on a bad revision; the catch logs it and the loop moves
                        // on.
                        imp.SetDefinitionsRevision(int.Parse(revision));
                        imp.SetDefinitionsIsProtected(true);
                        imp.Sauvegarde(Contexte, false);
                    }
                }
                catch
                {
                    // Failures are logged per definition, and the loop continues with the next
                    // node.
                    if (uid != "")
                        Contexte.Logs.Warning("Erreur lors de l'importation de la définition '{0}'", uid);
                }
                DataReader.Read();
            }
        }

        /// <summary>
        /// Posts the contact information and handles a "code:salt" reply: -1 logs an error, 0 means
        /// accepted, and 1 downloads a newer licence. Any other code is ignored. A reply without
        /// ':' throws, and SignalUsing logs it.
        /// </summary>
        void _UpdateInfos(ProgressTraitment tt, RepSignalArgs Infos)
        {
            var cl = _SignalClient;
            string[] returnStr = Encoding.UTF8.GetString(cl.UploadValues(ServerURL, "POST", Infos.GetArgs(_NextSignalSalt))).Split(':');
            // The salt is taken before the code is checked, so it is kept even on an error reply.
            _NextSignalSalt = returnStr[1];
            string resp = returnStr[0];
            switch (resp)
            {
                case "-1":
                    _ParentDaemon.Logs.Error("Erreur lors du signalement du service de réplication.");
                    return;

                case "0":
                    //OK
                break;

                case "1":
                    GetLatestLicence(tt, Infos);
                break;
            }
        }

        /// <summary>
        /// Collects param elements into a name-to-value dictionary, with each element's first
        /// attribute as the key. The loop continues while the node reached after each value has an
        /// attribute. A duplicate key makes Add throw; the method then logs a warning and returns
        /// null.
        /// </summary>
        Dictionary<string, string> _LoadParamsFromXml(XmlReader Reader, MetierParametre CurrentParams)
        {
            try
            {
                Dictionary<string, string> newParams = new Dictionary<string, string>();
                Reader.ReadToFollowing("param");
                while (Reader.MoveToNextAttribute())
                {
                    string param_key = Reader.Value;
                    Reader.MoveToContent();
                    string elmValue = Reader.ReadElementContentAsString();
                    newParams.Add(param_key, elmValue);
                }
                return newParams;
            }
            catch (Exception ex)
            {
                _ParentDaemon.Logs.Warning("Erreur lors de la réception des paramètres : {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Checks and converts one received value and stores it on CurrentParams. Returns true only
        /// when the value was set. An unknown name is logged at debug level and returns false.
        /// </summary>
        bool _SetParam(ContexteMetier ctx, MetierParametre CurrentParams, string param_key, string paramValue)
        {
            string log_value = paramValue;
            Param param = CurrentParams.Set[param_key];
            if (param == null)
            {
                _ParentDaemon.Logs.Debug("Erreur lors de la réception du paramètre {0} : paramètre inexistant !", param_key);
                return false;
            }

            // A non-empty definition parameter is checked against the stored definitions before it
            // is assigned.
            if (param.Type == ParamType.ParameterInfoDef && paramValue != "") {
                try
                {
                    //vérification de la def avant affectation
                    string curParamUID = CurrentParams.GetString(param_key);
                    // A changed UID must name an existing definition; otherwise false. Its label
                    // is appended: value X with label L becomes "X/L". That combined text is what
                    // gets converted and set below.
                    if (FormatString.SimpleUID(curParamUID) != paramValue)
                    {
                        MetierDefinitions newDef = MetierDefinitions.LoadFromDefinitions(ctx, paramValue);
                        if (newDef.IsCreation())
                        {
                            _ParentDaemon.Logs.Warning("Erreur lors de la réception du paramètre {0} : la définition {1} n'existe pas !", param_key, paramValue);
                            return false;
                        }
                        log_value = log_value + "/" + newDef.GetDefinitionsLibelle();
                    }
                    else if (FormatString.ExtendedInfoInUID(curParamUID) == "")
                    {
                        // Same UID with no extended info stored: the label is appended when the
                        // definition exists, and a missing one only warns. When extended info is
                        // already stored, the value is left as is and false is returned.
                        MetierDefinitions curDef = MetierDefinitions.LoadFromDefinitions(ctx, paramValue);
                        if (curDef.IsCreation())
                            _ParentDaemon.Logs.Warning("Erreur lors de la réception du paramètre {0} : la définition {1} n'existe pas !", param_key, paramValue);
                        else
                            log_value = log_value + "/" + curDef.GetDefinitionsLibelle();
                    }
                    else return false;
                }
                catch
                {
                    // A failed lookup only warns; conversion is still tried with the value built
                    // so far.
                    _ParentDaemon.Logs.Warning("Erreur lors de la réception du paramètre {0} : la définition {1} n'existe pas !", param_key, log_value);
                }
            }

            // A value that cannot be converted for this parameter gives null, and nothing is set.
            object value = CurrentParams.ConvertParamValueFromString(log_value, param_key);
            if (value != null)
            {
                CurrentParams.SetValue(param_key, value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same traversal as _LoadParamsFromXml, but each value is applied at once through
        /// _SetParam. A failure is logged for that parameter only. Returns how many values were
        /// accepted.
        /// </summary>
        int _SaveParamsFromXml(ContexteMetier ctx, XmlReader Reader, MetierParametre CurrentParams)
        {
            int modifications = 0;
            Reader.ReadToFollowing("param");
            while (Reader.MoveToNextAttribute())
            {
                string param_key = Reader.Value;
                try
                {
                    Reader.MoveToContent();
                    string elmValue = Reader.ReadElementContentAsString();
                    if (_SetParam(ctx, CurrentParams, param_key, elmValue))
                        modifications++;
                }
                catch (Exception ex)
                {
                    _ParentDaemon.Logs.Warning(ex, "Erreur lors de la réception du paramètre {0}", param_key);
                }
            }
            return modifications;
        }

        /// <summary>
        /// Applies every dictionary entry through _SetParam and returns how many were accepted.
        /// </summary>
        int _SaveParamsFromDictionnary(ContexteMetier ctx, Dictionary<string, string> Dic, MetierParametre CurrentParams)
        {
            int modifications = 0;
            foreach (var kvp in Dic)
            {
                if (_SetParam(ctx, CurrentParams, kvp.Key, kvp.Value))
                    modifications++;
            }
            return modifications;
        }

        /// <summary>
        /// Reads every following action element as an integer. A non-integer makes
        /// ReadElementContentAsInt throw, and the caller's round ends through its catch.
        /// </summary>
        List<int> _GetActionsFromXml(XmlReader Reader)
        {
            List<int> ret = new List<int>();
            while (Reader.ReadToFollowing("action"))
            {
                Reader.MoveToContent();
                ret.Add(Reader.ReadElementContentAsInt());
            }
            return ret;
        }

        /// <summary>
        /// Reads the depth 2 children of a files element: the first attribute is the uid and the
        /// second the revision. For a duplicate uid the first entry is kept. long.Parse throws on a
        /// bad revision.
        /// </summary>
        Dictionary<string, long> _GetFilesRevsFromXml(XmlReader Reader)
        {
            Dictionary<string, long> ret = new Dictionary<string, long>();
            Reader.Read();
            while (Reader.Depth == 2)
            {
                Reader.MoveToNextAttribute();
                string uid = Reader.Value;
                Reader.MoveToNextAttribute();
                long revision = long.Parse(Reader.Value);
                if (!ret.ContainsKey(uid))
                    ret.Add(uid, revision);
                Reader.Read();
            }
            return ret;
        }

        /// <summary>
        /// Fetches a newer licence. It posts a download request, decodes the base64 licence and
        /// overwrites licence.xml, then reloads the licence and restarts services. Internal
        /// sessions are kicked and tokens and slots reloaded. A confirmation is posted with the new
        /// hash. Each reply updates the salt, and any failure is wrapped in one exception for the
        /// caller.
        /// </summary>
        void GetLatestLicence(ProgressTraitment tt, RepSignalArgs Infos)
        {
            var cl = _SignalClient;
            _ParentDaemon.Logs.Info("Le serveur de mises à jour propose une version plus récente de votre licence, rapatriement...");

            try
            {
                string[] result = Encoding.UTF8.GetString(cl.UploadValues(ServerURL,
                    "POST", Infos.GetDownloadLicenceArgs(_NextSignalSalt))).Split(':');
                _NextSignalSalt = result[1];
                // A status starting with "-1" is an error; the salt has already been taken from
                // the reply.
                if (result[0].StartsWith("-1"))
                    throw new Exception(LoadPack.Translate("Erreur lors du rappatriement de la licence Le serveur distant a renvoyé une erreur."));
                IOLicence.IOLicence nl = new IOLicence.IOLicence();
                // The first reply field is the licence text, UTF-8 encoded and then base64
                // encoded.
                nl.LoadLicenceFromString(Encoding.UTF8.GetString(Convert.FromBase64String(result[0])));
                // The false argument overwrites licence.xml instead of appending to it.
                using (StreamWriter writer = new StreamWriter(_ParentDaemon.Config.LicencePath + "licence.xml", false)) {
                    writer.Write(nl.LicenceXML);
                }
                _ParentDaemon.LoadLicence(tt);
                _ParentDaemon.StartServices();

                _ParentDaemon.AdministrativeKick(tt, Constantes.RepBrokeReason.Autorenewal, SessionType.Connexion_Interne);

                try {
                    // GetConnection is called with -1 instead of the 5000 used elsewhere. The
                    // connection is released in the finally, and a database failure is wrapped
                    // here and then again by the outer catch.
                    DbConnection SQLConnexion = _ParentDaemon.SqlPool.GetConnection(tt, -1);
                    try
                    {
                        _ParentDaemon.LoadTokens(tt, SQLConnexion);
                        _ParentDaemon.SetMaximumSlots(_ParentDaemon.Config);
                    }
                    finally
                    {
                        _ParentDaemon.SqlPool.Delock(SQLConnexion);
                    }
                }
                catch (Exception exBase)
                {
                    throw new Exception(LoadPack.Translate("Base de données inaccessible, renouvellement de la licence impossible"), exBase);
                }

                // The confirmation carries the hash of the licence just written, not the one sent
                // in the signal.
                Infos.LicenceHash = nl.LicenceMD5;
                cl.Encoding = Encoding.UTF8;
                result = Encoding.UTF8.GetString(cl.UploadValues(ServerURL, "POST", Infos.GetConfirmLicenceArgs(_NextSignalSalt))).Split(':');
                _NextSignalSalt = result[1];

            }
            catch (Exception ex)
            {
                throw new Exception(LoadPack.Translate("Impossible de mettre la licence à jour !"), ex);
            }
        }

        /// <summary>
        /// Fetches distributor messages one per request until the server answers "0". Each message
        /// is built, given recipients and attachments, and sent through the database. last_id and
        /// any kept error text go with the next request. Any exception is logged and stops the
        /// loop.
        /// </summary>
        void GetNextMessage(ProgressTraitment tt, RepSignalArgs Infos)
        {
            string last_id = string.Empty;
            string errorMsg = string.Empty;
            while (true)
            {
                try
                {
                    string result = string.Empty;
                    // On Unix the client encoding is set to UTF-8 before posting; otherwise the
                    // two branches send the same request.
                    if (Environment.OSVersion.Platform == PlatformID.Unix)
                    {
                        _SignalClient.Encoding = Encoding.UTF8;
                        result = Encoding.UTF8.GetString(_SignalClient.UploadValues(ServerURL, "POST", Infos.GetNextMessageArgs(_NextSignalSalt, last_id, errorMsg)));
                    }
                    else
                    {
                        result = Encoding.UTF8.GetString(_SignalClient.UploadValues(ServerURL, "POST", Infos.GetNextMessageArgs(_NextSignalSalt, last_id, errorMsg)));
                    }

                    // A kept error message is reported in exactly one request and then cleared.
                    if (errorMsg != string.Empty)
                        errorMsg = string.Empty;

                    string[] returnStr = result.Split(':');
                    _NextSignalSalt = returnStr[1];
                    // "0" means no message is left; the salt has already been updated.
                    if (returnStr[0] == "0")
                        break;
                    string[] vars = returnStr[0].Split('\\');
                    // A message is eight backslash-separated fields, described below. Any other
                    // count reaches the unexpected-reply exception, which ends the loop.
                    if (vars.Length == 8)
                    {
                        //Objet en base64
                        string subject = Encoding.Default.GetString(Convert.FromBase64String(vars[0]));
                        //Corps en base64
                        string content = Encoding.Default.GetString(Convert.FromBase64String(vars[1]));
                        //Urgent "0"/"1"
                        bool urgent = vars[2] == "1" ? true : false;
                        //Liste des jetons de domaines (virgule en séparateur)
                        List<string> tokens = new List<string>(vars[3].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                        //Liste des droits (virgule en séparateur)
                        string[] rights = vars[4].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        //Liste des destinataires designés en UIDs Base64
                        string destList = Encoding.Default.GetString(Convert.FromBase64String(vars[5])).Replace(',', ';');
                        //Identifiant du prochain message
                        last_id = vars[6];
                        //Attachements "uid=filename", séparateur | entre les fichiers
                        Dictionary<string, string> attachUidPath = new Dictionary<string, string>();
                        // Example: "a=x.pdf|b=y.doc" gives a to x.pdf and b to y.doc. Entries
                        // without exactly one '=' are skipped, and for a duplicate uid the first
                        // is kept.
                        if (vars[7] != "")
                        {
                            foreach (string att in vars[7].Split('|'))
                            {
                                string[] f = att.Split('=');
                                if (f.Length == 2)
                                    if (!attachUidPath.ContainsKey(f[0]))
                                        attachUidPath.Add(f[0], f[1]);
                            }
                        }

                        MetierMsg newMessage = new MetierMsg(LoadPack.Translate("Message de votre distributeur"), subject);
                        newMessage.TargetDirectory = MetierMsg.DirectoryANNOUNCE;
                        newMessage.Append(content);
                        newMessage.SetDestinataires(destList);

                        // Urgent messages also get the fixed destination number "16384".
                        if (urgent)
                            newMessage.AddDestinataireNos("16384");

                        List<MetierMsgAttachement> MsgAttachs = new List<MetierMsgAttachement>();
                        foreach (var file in attachUidPath)
                        {
                            // Each attachment is downloaded into a new temporary file with its own
                            // query string. The salt is not refreshed from these downloads.
                            _SignalClient.QueryString = Infos.GetPieceJointeArgs(_NextSignalSalt, file.Key);
                            string filename = _ParentDaemon.GetNewTmpFilename();
                            _SignalClient.DownloadFile(ServerURL, filename);
                            MsgAttachs.Add(MetierMsgAttachement.CreateFromFile(filename, file.Value, true));
                        }
                        // Cleared so the next POST in the loop carries no attachment arguments.
                        _SignalClient.QueryString = null;

                        newMessage.AddAttachment(MsgAttachs);

                        DbConnection conn = _ParentDaemon.SqlPool.GetConnection(tt, -1);
                        try
                        {
                            try
                            {
                                // The profile table is read only when tokens or rights were given.
                                if (rights.Length > 0 || tokens.Count > 0)
                                {
                                    SQLDirectReader rCtx;
                                    (rCtx = new SQLDirectReader(conn, "SELECT no_profil, rights, type_prog FROM profil")).DatasTraitment += (sqlReader, SqlDataResult) =>
                                    {
                                        // A profile is added when its type_prog is in the token
                                        // list. It is also added once when its rights contain any
                                        // listed right. Example: rights "3,5" add a profile
                                        // holding right 5, then stop checking.
                                        while (SqlDataResult.DataReader.Read())
                                        {
                                            //Affectation des destinataires designés par leur token programme
                                            if (tokens.Contains(SqlDataResult.DataReader.GetString(2)))
                                                newMessage.AddDestinataireNos(SqlDataResult.DataReader.GetString(0));

                                            //Affectation des destinataires profils par droits
                                            if (rights.Length > 0)
                                            {
                                                Rights r = IOLicence.Rights.FromString(SqlDataResult.DataReader.GetString(1), false);
                                                foreach (string right in rights)
                                                    if (r.ContainsAtLeastOne((CSTRights)int.Parse(right)))
                                                    {
                                                        newMessage.AddDestinataireNos(SqlDataResult.DataReader.GetString(0));
                                                        break;
                                                    }
                                            }
                                        }
                                    };
                                    rCtx.Execute(tt);
                                }

                                newMessage.Send(new ContexteReplicateur(tt, _ParentDaemon.CreateEnvironment(), conn));
                            }
                            catch (Exception ex)
                            {
                                // Errors from that source are kept in errorMsg and sent with the
                                // next request while the loop continues. Other exceptions go to
                                // the outer catch and end the loop. The connection is released
                                // first in either case.
                                if (ex.Source == "piu-Systeme")
                                    errorMsg = ex.Message;
                                else
                                    throw ex;
                            }
                        }
                        finally
                        {
                            _ParentDaemon.SqlPool.Delock(conn);
                        }

                        // Requests the next message using the last_id just read.
                        continue;
                    }

                    throw new Exception(LoadPack.StringFormat("Erreur durant le téléchargement d'un message le serveur à répondu d'une manière inattendue !"));
                }
                catch (Exception ex)
                {
                    // Any failure is logged with its exception, and no further messages are
                    // fetched in this call.
                    _ParentDaemon.Logs.Warning(ex, "Erreur durant le téléchargement d'un message depuis le serveur de licence :");
                    break;
                }
            }
        }

        #endregion
    }
}
