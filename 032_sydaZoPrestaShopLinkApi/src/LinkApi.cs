/*
 * Synchronises a retail back office with a remote web-shop module over HTTP. It first discovers
 * and version-checks the module. It then builds one XML import document of catalog, stock,
 * promotion, customer and voucher changes and uploads it, gzipped and split into parts when large,
 * together with any photos the shop lacks. It also pulls customers and orders back and imports
 * them as members and sales. Incremental work is driven by per-element watermarks (SyncInfo)
 * stored as a JSON array on the site row: each Prepare* method selects rows modified after its
 * watermark through a Syncer, and Commit advances the watermark in memory. Init must run first,
 * and the constructor does it, because every later call depends on _ModuleURL, _PolarisLinkVersion
 * and _Informations. Within one Execute run the Prepare* methods share an ExecuteOnStreamArgs
 * (writer, photo set, classification tree, critmods whose stock is already written), and the
 * watermarks are saved only after the upload has been accepted.
 */
using LoadResources;
using logger;
using Microsoft.Win32;
using HttpClient = System.Net.Http.HttpClient;
using NetworkLayer.Utilitaires;
using torbeZo;
using static norteRo.QueVeuxTu;
using sydaZo.PrestaShop.Utilitaires;
using norroZo.Utilitaire;
using piu_Ventes;
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using TemplateObjet;
using TemplateObjet.API;
using static TemplateObjet.ProgressTraitment;
using static piu_Ventes.MetierDebit;

namespace sydaZo.PrestaShop.LinkApi
{
    public class LinkApi
    {
        /// <summary>
        /// Tax rate per tax-group number, as a fraction (0.20 for a 20 % rate), filled once by
        /// LoadTauxTVA. GetTauxTVA throws while this is still null, so every preparation that
        /// converts prices to tax-free values calls LoadTauxTVA before building its first object.
        /// </summary>
        Dictionary<string, decimal> _TauxTaxes;
        /// <summary>
        /// Batch size shared by several loops: model keys, critmods and photo ids are put into SQL
        /// IN lists at most 1000 at a time. SendToAPI also reuses it as the retry pause it passes
        /// to CancelableSleep after an IOException.
        /// </summary>
        const int QueueIterationCount = 1000;
        /// <summary>
        /// When set, Init uses the preprod URL and GetSyncInfo prefixes every watermark key with
        /// "preprod_", so the production checkpoints never move. ImportChanges also returns at
        /// once, so no orders or customers are imported.
        /// </summary>
        bool _PreprodMode;
        internal readonly PrestaShopWebSiteConfiguration Configuration;

        /// <summary>
        /// Set by Init only when the version endpoint answers JSON with api_enabled true and a
        /// version string. Init throws if it stays null, which is why Execute reads support_zip
        /// from it without a null check.
        /// </summary>
        LinkApiVersion _PolarisLinkVersion;
        LinkApiInformation _Informations;
        /// <summary>
        /// Byte counters: _StatsSent adds the length of every stream body sent, once per attempt,
        /// so retries count again. _StatsReceive adds the character length of every response
        /// string.
        /// </summary>
        long _StatsReceive;
        long _StatsSent;
        /// <summary>
        /// Date header of the last response seen by SendToAPI. ImportChanges uses it as the next
        /// watermark when the changes element carries no date attribute.
        /// </summary>
        DateTime? _ServerTime;

        public LinkApiInformation Informations { get => _Informations; }
        public long StatsReceive { get => _StatsReceive; }
        public long StatsSent { get => _StatsSent; }

        /// <summary>
        /// Authenticated client created lazily by GetWebClient. It must not be created before Init
        /// has fixed _ModuleURL, because the credential cache entry is bound to that exact URL.
        /// </summary>
        HttpClient _WebClient;
        /// <summary>
        /// Watermarks keyed by element name, with the preprod prefix when relevant. The field is
        /// null until LoadSyncInfos runs, and GetSyncInfo relies on it having been loaded.
        /// </summary>
        Dictionary<string, SyncInfo> _SyncInfos;
        /// <summary>
        /// JSON text as last loaded or saved. SaveSyncInfos compares the current serialisation
        /// against it and replicates nothing when they are equal.
        /// </summary>
        string _SyncInfosStr;
        /// <summary>
        /// Once Init has finished, this is the base URL ending with "controller=". Every service
        /// name and its query string is appended to it, for example base + "api_info".
        /// </summary>
        string _ModuleURL = "";
        /// <summary>
        /// Largest body sent in one request: 4000000 bytes unless Init lowers it to a smaller
        /// max_upload reported by the module. Execute also uses it as the initial capacity of the
        /// in-memory upload stream, and SendPartsToApi as the part size.
        /// </summary>
        int _LinkApiMaxUploadSize = 4000000;

        /// <summary>
        /// Construction runs the full discovery in Init. It therefore blocks on network calls and
        /// throws when the module is missing, too old or unreachable, so a built instance always
        /// has a usable base URL and information.
        /// </summary>
        public LinkApi(ContexteMetier ctx, PrestaShopWebSiteConfiguration configuration, bool preprodMode = false)
        {
            _PreprodMode = preprodMode;
            Configuration = configuration;
            Init(ctx);
        }


        /// <summary>
        /// Finds the module, checks its version and loads its information. The configured URL is
        /// normalised, then the api_version endpoint is requested with automatic redirects off, so
        /// that each 301, 302 or 307 is followed by hand into _ModuleURL (at most 10 hops). Any
        /// failure first runs CancelCheck and then rethrows the original exception.
        /// </summary>
        void Init(ContexteMetier ctx)
        {
            try
            {
                using (ctx.Doing("Interrogation version PrestaShop LinkAPI"))
                {
                    var ct = ctx.ProgressTraitment.CancellationToken;

                    var moduleURLAlias = "index.php?fc=module&module=polarislink&controller=";
                    string moduleURL = moduleURLAlias + "api_version";

                    // Normalisation trace: "X/api/" loses its trailing slash, then the three
                    // characters "api", giving "X/". A bare "X" just gains the slash. The module
                    // path is then appended to that root.
                    var websiteUrl = _PreprodMode ? Configuration._SpecificConfig.PreprodURL : Configuration._SpecificConfig.URL;

                    // A missing or empty URL for the selected mode, production or preprod, aborts
                    // before any request is made.
                    if (websiteUrl == null || websiteUrl == "")
                        throw new Exception("Aucune URL définie !");
                    if (websiteUrl.EndsWith("/"))
                        websiteUrl = websiteUrl.Substring(0, websiteUrl.Length - 1);
                    if (websiteUrl.EndsWith("/api"))
                        websiteUrl = websiteUrl.Substring(0, websiteUrl.Length - 3);
                    if (!websiteUrl.EndsWith("/"))
                        websiteUrl += "/";

                    _ModuleURL = websiteUrl + moduleURL;

                    // Redirect budget: each pass of the loop consumes one try, so a chain longer
                    // than ten hops throws instead of looping forever.
                    int tries = 10;
                    bool done = false;
                    while (!done)
                    {
                        if (tries-- <= 0)
                            throw new Exception("Trop de redirections dans l'appel PrestaShop par le serveur");

                        // A fresh client without credentials or auto-redirect is used here because
                        // _ModuleURL may still change. ResponseHeadersRead lets the status be
                        // inspected before the body is read.
                        var task = CreateWebClient(false, false).GetAsync(_ModuleURL, HttpCompletionOption.ResponseHeadersRead, ct);
                        task.Wait();

                        using (var response = task.Result)
                        {
                            if (response != null)
                            {
                                // On a redirect, the last Location value replaces _ModuleURL and
                                // the loop requests that address again. Any other status sets
                                // done, so the loop ends after this pass.
                                if (response.StatusCode == HttpStatusCode.MovedPermanently
                                    || response.StatusCode == HttpStatusCode.Found
                                    || response.StatusCode == HttpStatusCode.TemporaryRedirect
                                    || response.StatusCode == HttpStatusCode.MovedPermanently)
                                {
                                    foreach (var loc in response.Headers.GetValues("Location"))
                                        _ModuleURL = loc;
                                    continue;
                                }
                                else
                                {
                                    done = true;
                                }
                                // Only a 200 answer can set the version. A 404 falls through with
                                // _PolarisLinkVersion still null, which becomes the
                                // module-not-found error below. Any other status throws at once.
                                if (response.StatusCode == HttpStatusCode.OK)
                                {
                                    var task2 = response.Content.ReadAsStringAsync();
                                    task2.Wait(ct);

                                    LinkApiVersion json = null;
                                    // A body that is not the expected JSON is logged as a warning
                                    // and treated as having no version. The run then still ends in
                                    // the module-not-found error below, not in a parse exception.
                                    try
                                    {
                                        json = task2.Result.LoadFromJSON<LinkApiVersion>();
                                    }
                                    catch (Exception ex)
                                    {
                                        ctx.Logs.Warning(ex,"impossible d'obtenir des informations cohérentes de la passerelle, passage en mode legacy...");
                                        json = null;
                                    }

                                    if (json != null && json.api_enabled && json.api_version != null)
                                    {
                                        _PolarisLinkVersion = json;

                                        // Keeps the smaller of the local default and the server
                                        // limit. For example, a max_upload of 2000000 makes every
                                        // part sent by SendPartsToApi at most 2000000 bytes.
                                        if (_LinkApiMaxUploadSize > _PolarisLinkVersion.max_upload)
                                            _LinkApiMaxUploadSize = _PolarisLinkVersion.max_upload;
                                    }
                                }
                                else if (response.StatusCode != HttpStatusCode.NotFound)
                                {
                                    throw new LException("le serveur a renvoyé un code d'erreur {0} inattendu", response.StatusCode);
                                }
                            }
                        }
                    }

                    // Removes the api_version controller name so the base ends with "controller=",
                    // even after redirects: "...controller=api_version" becomes "...controller="
                    // and later calls append their own service name.
                    _ModuleURL = _ModuleURL.Replace(moduleURL, moduleURLAlias);

                    if (_PolarisLinkVersion != null)
                    {
                        // Logs the module version and adds an SSL note when the final URL uses
                        // https.
                        ctx.Logs.Info("PolarisLinkAPI version {0}{1}", _PolarisLinkVersion.version, new Uri(_ModuleURL).Scheme.ToLower() == "https" ? " (SSL)" : "");
                        // Versions below 3.12 are refused. The comparison uses System.Version, so
                        // "3.9" counts as lower than "3.12" even though it sorts higher as text.
                        if (new Version(_PolarisLinkVersion.version) < new Version("3.12"))
                            throw new Exception("Cette version de Polaris ne communique qu'avec les passerelles de version 3.12 et supérieure : vous devez mettre à jour votre module PolarisLink pour continuer.");
                    }
                    else
                    {
                        throw new LException("Le module PolarisLink n'a pas été trouvé sur votre distribution de Prestashop");
                    }
                }

                // First authenticated call, made only once _ModuleURL is final. Its result holds
                // accept_photos, which gates every photo element and upload, and resync, which
                // Sync reads.
                _Informations = SendToAPI(ctx, "api_info").LoadFromJSON<LinkApiInformation>();

            }
            catch
            {
                ctx.ProgressTraitment.CancelCheck();
                throw;
            }
        }

        /// <summary>
        /// Builds a new client on every call. With credentials, Basic authentication for user
        /// "linkapi" with the configured API key is registered for _ModuleURL, and PreAuthenticate
        /// sends it with the first request. Requests time out after ten minutes.
        /// </summary>
        HttpClient CreateWebClient(bool useCredential = true, bool autoRedirect = true)
        {
            var handler = new HttpClientHandler();
            if (useCredential)
            {
                var cc = new CredentialCache();
                cc.Add(new Uri(_ModuleURL), "Basic", new NetworkCredential("linkapi", Configuration._SpecificConfig.APIKey));

                handler.Credentials = cc;
                handler.PreAuthenticate = true;
            }
            // Init turns redirects off so it can see them; normal calls let the handler follow
            // them.
            handler.AllowAutoRedirect = autoRedirect;

            return new HttpClient(handler)
            {
                DefaultRequestHeaders =
                {
                    { "User-Agent", LoadPack.ProductName + " "+LoadPack.ProductVersionToString() }
                },
                Timeout = TimeSpan.FromMinutes(10)
            };
        }

        /// <summary>
        /// Caches one authenticated client for the object's lifetime. The first call must come
        /// after Init, since the credential entry is bound to the final _ModuleURL.
        /// </summary>
        HttpClient GetWebClient()
        {
            var c = _WebClient;
            if (c == null)
            {
                c = CreateWebClient();
                _WebClient = c;
            }

            return c;
        }

        /// <summary>
        /// In debug mode only, logs the HTTP status and at most 10000 characters of an HTML body.
        /// Reading stops at about 1000000 characters or at &lt;/body&gt;, and script blocks matched
        /// by the regex are replaced by a mask before logging.
        /// </summary>
        void DebugResponse(ULog log, WebResponse response)
        {
            if (log.DebugMode)
            {
                var httpResp = response as HttpWebResponse;
                if (httpResp != null)
                {
                    var sb = new StringBuilder();
                    using (var s = new StreamReader(httpResp.GetResponseStream()))
                    {

                        // When a line contains <body, everything collected so far is dropped and
                        // only the text after the tag's closing > is kept. The line holding
                        // </body> contributes its text before the tag and stops the read.
                        while (!s.EndOfStream && sb.Length < 1000000)
                        {
                            var l = s.ReadLine();
                            if (l.Contains("<body"))
                            {
                                sb.Clear();
                                var tidx = l.IndexOf("<body");
                                tidx = l.IndexOf(">", tidx);
                                if (tidx > 0)
                                    sb.Append(l.Substring(tidx + 1));
                            }
                            else if (l.Contains("</body>"))
                            {
                                sb.Append(l.Substring(0, l.IndexOf("</body>")));
                                break;
                            }
                            else
                            {
                                sb.AppendLine(l);
                            }
                        }
                    }


                    var rr = new System.Text.RegularExpressions.Regex("<script(.*)</script>").Replace(sb.ToString(), "**beeep**");

                    log.Debug("Code réponse HTTP : {0}", (int)httpResp.StatusCode);
                    log.Debug("Corps réponse HTTP : {0}", rr.Trunc(10000));
                }
            }
        }

        /// <summary>
        /// Sends api_enqueueJob payloads of at least _LinkApiMaxUploadSize bytes in parts; any
        /// other call goes straight to SendToAPI. Each part is a PUT with partial=1, the id
        /// returned by the first part and its byte offset, and a final bodyless GET with the id and
        /// total length closes the job, whose answer is returned. Trace for 9000000 bytes with a
        /// 4000000 limit: parts at offsets 0, 4000000 and 8000000 (the last one 1000000 bytes
        /// long), then the closing call with startAt=9000000.
        /// </summary>
        string SendPartsToApi(ContexteMetier ctx, string webServiceName, Stream processStream = null, string contentType = null, int nbTries = 5)
        {

            if (webServiceName == "api_enqueueJob"
                && processStream.Length >= _LinkApiMaxUploadSize)
            {
                // Progress shows the payload size in kilobytes, and the part counter is updated
                // before each read.
                using (var tb = ctx.Doing("Envoi vers le serveur ({0:F0}ko)", processStream != null ? processStream.Length / 1024 : 0))
                {

                    // The part count only feeds the progress text; the loop itself is driven by
                    // the stream position.
                    int nbParts = Convert.ToInt32(Math.Ceiling((decimal)processStream.Length / (decimal)_LinkApiMaxUploadSize));
                    byte[] buffer = new byte[_LinkApiMaxUploadSize];
                    int startAt = 0;
                    string id = "";
                    int partNo = 0;

                    // Rewinds because the caller has just finished writing the stream.
                    processStream.Seek(0, SeekOrigin.Begin);
                    while (processStream.Position < processStream.Length)
                    {
                        tb.SetProgress("Partie {0}/{1}", ++partNo, nbParts);

                        var read = processStream.Read(buffer, 0, buffer.Length);
                        // A zero-byte read ends the loop even if Position had not reached Length.
                        if (read == 0)
                            break;

                        using (var tmpStream = new MemoryStream())
                        {
                            tmpStream.Write(buffer, 0, read);
                            // The first part is sent with an empty id. Its JSON reply supplies the
                            // id used by every later part and by the closing call.
                            var result = SendToAPI(ctx, webServiceName + $"&partial=1&id={id}&startAt={startAt}", tmpStream, contentType, nbTries);
                            if (startAt == 0)
                            {
                                //premiere requete = reception de l'id
                                var obj = result.LoadFromJSON<LinkAPIEnqueueResult>();
                                id = obj.id;
                            }
                            startAt += read;
                        }
                    }

                    return SendToAPI(ctx, webServiceName + $"&id={id}&startAt={startAt}", null, contentType, nbTries);
                }
            }
            else return SendToAPI(ctx, webServiceName, processStream, contentType, nbTries);
        }

        /// <summary>
        /// Performs one service call: a PUT of processStream (rewound first) when a stream is
        /// given, otherwise a GET, and returns the body text. The loop allows nbTries + 1 attempts,
        /// with the counter running from 1 to nbTries + 1. Only an IOException is retried, after a
        /// cancellable pause. A reply is accepted only if it starts with [, { or an XML
        /// declaration, carries no nonzero error field and has a success status.
        /// </summary>
        string SendToAPI(ContexteMetier ctx, string webServiceName, Stream processStream = null, string contentType = null, int nbTries = 5)
        {
            var client = GetWebClient();

            int nbTry = 0;
            while (nbTry <= nbTries)
            {
                nbTry++;
                using (var pr = ctx.Doing("Envoi vers le serveur ({0:F0}ko - essai n°{1}/{2})", processStream != null ? processStream.Length / 1024 : 0, nbTry, nbTries))
                {
                    // Checked before each attempt so that a cancelled run stops instead of
                    // retrying.
                    ctx.ProgressTraitment.CancelCheck();
                    try
                    {
                        var ct = ctx.ProgressTraitment.CancellationToken;

                        Task<HttpResponseMessage> task;
                        if (processStream != null)
                        {
                            // Counted on every attempt, so a retried upload adds its length again.
                            _StatsSent += processStream.Length;
                            processStream.Seek(0, SeekOrigin.Begin);

                            // The caller still owns processStream after the call, because
                            // SendPartsToApi and Execute keep using it, so the request content
                            // gets a wrapper rather than the stream itself.
                            task = client.PutAsync(_ModuleURL + webServiceName, new StreamContent(new NonClosingStream(processStream)), ct);
                        }
                        else
                        {
                            // A GET waits for the whole body before the task completes.
                            task = client.GetAsync(_ModuleURL + webServiceName, HttpCompletionOption.ResponseContentRead, ct);
                        }
                        task.Wait();

                        // The Date header of every response updates _ServerTime, the fallback
                        // watermark used by ImportChanges.
                        if (task.Result.Headers.Date.HasValue)
                            _ServerTime = task.Result.Headers.Date.Value.DateTime;

                        var task2 = task.Result.Content.ReadAsStringAsync();
                        task2.Wait();
                        _StatsReceive += task2.Result.Length;

                        // An {"error": reply with a nonzero code ends the attempts at once. The
                        // counter is pushed past the limit and an LException carrying the code and
                        // the message is thrown.
                        if (task2.Result.StartsWith("{\"error\":"))
                        {
                            var json = task2.Result.LoadFromJSON<LinkApiError>();
                            if (json.error != 0)
                            {
                                nbTry = nbTries + 1;
                                throw new LException("Le serveur a renvoyé une erreur : {0} - {1}", json.error, json.msg);
                            }
                        }
                        // Any other body that is not JSON or XML, such as an HTML error page, is
                        // reported with the full URL and its first 2000 characters, again without
                        // retrying.
                        if (!task2.Result.StartsWith("[") && !task2.Result.StartsWith("{") && !task2.Result.StartsWith("<?xml ")
                            )
                        {
                            nbTry = nbTries + 1;
                            throw new LException("Le serveur a renvoyé une erreur inconnue pour l'URL {0} : {1}", _ModuleURL + webServiceName, task2.Result.Trunc(2000));
                        }

                        // The status is checked only after the body tests. A failing status with a
                        // recognisable error body therefore reports that body's message rather
                        // than the bare status code.
                        task.Result.EnsureSuccessStatusCode();
                        return task2.Result;
                    }
                    catch (IOException ex)
                    {
                        ctx.ProgressTraitment.CancelCheck();

                        // Retries while attempts remain. On the last attempt the IOException is
                        // wrapped in an LException instead of being retried.
                        if (nbTry <= nbTries)
                        {
                            ctx.Logs.Warning(ex, "erreur lors de l'envoi des informations au serveur, réessai");
                            ctx.ProgressTraitment.CancelableSleep(QueueIterationCount);
                        }
                        else
                        {
                            throw new LException("trop d'erreur lors de l'envoi des informations au serveur", ex);
                        }
                    }
                    catch
                    {
                        throw;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Reloads every watermark for this site from the checkpoint column of its si_site row, a
        /// JSON array of SyncInfo. When an Elt appears twice, the last entry wins. The raw JSON is
        /// kept so SaveSyncInfos can tell whether anything changed. Any unsaved in-memory watermark
        /// is discarded, so Execute and Sync call this before preparing work.
        /// </summary>
        void LoadSyncInfos(ContexteMetier ctx)
        {
            _SyncInfos = new Dictionary<string, SyncInfo>();

            var json = "";
            // With no matching row, json stays empty and _SyncInfos starts empty apart from what
            // LoadFromJSON returns.
            ctx.SQLReader($"SELECT checkpoint FROM si_site WHERE no_si_site = {Configuration.NoSite}", r =>
            {
                json = r.DataReader.GetString(0);
            });

            var o = json.LoadFromJSON<SyncInfo[]>();
            if (o != null)
            {
                foreach (var i in o)
                {
                    if (!_SyncInfos.ContainsKey(i.Elt))
                        _SyncInfos.Add(i.Elt, i);
                    else _SyncInfos[i.Elt] = i;
                }
            }
            _SyncInfosStr = json;
        }

        /// <summary>
        /// Returns the live SyncInfo for an element, creating it with the reset watermark when
        /// absent so that every row qualifies on the first run. Callers mutate the returned object
        /// (Reset, Syncer.Commit, ImportChanges), and SaveSyncInfos persists the change. In preprod
        /// mode the key becomes "preprod_" + element, so "stocks" is stored as "preprod_stocks".
        /// </summary>
        public SyncInfo GetSyncInfo(string element)
        {
            var key = _PreprodMode ? "preprod_" + element : element;

            if (_SyncInfos.ContainsKey(key))
                return _SyncInfos[key];

            var si = new SyncInfo();
            si.Elt = key;
            si.LM = "2000-01-01 00:00:00";

            _SyncInfos.Add(key, si);

            return si;
        }

        /// <summary>
        /// Serialises all watermarks and queues an update of si_site.checkpoint through the
        /// replicator only when the JSON differs from the last loaded or saved text. _SyncInfosStr
        /// is updated at once, so a second call with no new change sends nothing.
        /// </summary>
        internal void SaveSyncInfos(ContexteMetier ctx)
        {
            const string k = "si_site";

            if (_SyncInfos != null)
            {
                var js = _SyncInfos.Values.ToJSON();

                if (js != _SyncInfosStr)
                {
                    var inst = new InstructionUpdate(k, new Field("checkpoint", js.ToString()), Configuration.NoSite + "");
                    inst.DNRAM = true;
                    ctx.SendToReplicateur(inst, RepPriorities.PrioCatch, JobTypes.Prioritaire);

                    _SyncInfosStr = js;
                }
            }
        }

        /// <summary>
        /// Removes the named elements' watermarks, loading them first if needed, and saves. The
        /// next GetSyncInfo for those elements creates them again with the reset watermark, so
        /// their rows are all selected on the next run.
        /// </summary>
        void SetResyncElements(ContexteMetier ctx, params string[] elements)
        {
            if (_SyncInfos == null)
                LoadSyncInfos(ctx);

            foreach (var element in elements)
                if (_SyncInfos.ContainsKey(element))
                    _SyncInfos.Remove(element);

            SaveSyncInfos(ctx);
        }

        /// <summary>
        /// One watermark: Elt is the key and LM the text of the last sync time. LM is compared as
        /// text against GREATEST(...)::TEXT in the SQL filters. Reset moves LM back to a fixed
        /// early timestamp so every row qualifies again.
        /// </summary>
        public class SyncInfo
        {
            public string Elt;
            public string LM;

            public void Reset()
            {
                LM = "2000-01-01 00:00:00";
            }

            public static SyncInfo Empty(string elt)
            {
                return new SyncInfo { Elt = elt, LM = "" };
            }
        }

        /// <summary>
        /// Customer record from the pulled changes, filled by XmlSerializer from a &lt;customer&gt;
        /// element. Import merges it into the local member found by mail.
        /// </summary>
        [XmlRoot("customer")]
        public class CustomerImport
        {
            public string firstname;
            public string lastname;
            public string title = "";
            public int? optin = 0;
            public DateTime? birthday;
            public int? gender;
            public string notes;
            [XmlArrayItem("mail")]
            public string[] mails;

            public long FindNoPaysFromISO(string iso)
            {
                return 16384L;
            }

            /// <summary>
            /// Uses the first mail as the identity; without a mail the record is skipped and still
            /// counts as success. Each mail is tried in turn and the first one matching an existing
            /// member wins. Otherwise the last lookup's result is used, and when it is a creation
            /// it receives a default name, store, card type and country from configuration.
            /// Non-empty incoming fields then overwrite the member, which is saved only if
            /// something changed. Any exception is logged and returns false, which ImportChanges
            /// counts as an error.
            /// </summary>
            public bool Import(LinkApi lnkApi, ContexteMetier ctx)
            {
                string mail = "";
                if (mails != null && mails.Length > 0)
                    mail = mails[0];

                if (mail != "")
                {
                    using (ctx.Doing("Importation du client {0}", mail))
                    {
                        try
                        {
                            MetierClient clt = null;

                            if (mails != null)
                            {
                                foreach (var m in mails)
                                {
                                    clt = MetierClient.LoadMail(ctx, m, null, false);
                                    if (clt.GetMembreNoMembre() != null)
                                        break;
                                }
                            }

                            if (clt.IsCreation())
                            {
                                clt.SetMembreIdent("");
                                clt.SetMembreNom("INCONNU");
                                clt.SetMembrePrenom("INCONNU");
                                clt.SetMembreMail(mail);
                                clt.SetMembreChef(true);
                                clt.SetFamilleClientNoMagasin(lnkApi.Configuration.NoMagasinRef);
                                clt.SetNoTypeCarte(lnkApi.Configuration.NoTypeCarte);
                                clt.SetAdressesNoPays(Convert.ToInt64(lnkApi.Configuration.NoPaysMagRef));
                            }

                            // Only codes 0 and 1 set the member's sex; any other value, like null,
                            // leaves it unchanged.
                            if (this.gender != null)
                                switch (this.gender)
                                {
                                    case 0: clt.SetMembreSexe(Sexe.Homme); break;
                                    case 1: clt.SetMembreSexe(Sexe.Femme); break;
                                }
                            // Non-empty incoming values overwrite local ones; empty or null fields
                            // never clear existing data.
                            if (title != null && title != "") clt.SetMembreIdent(title);
                            if (lastname != null && lastname != "") clt.SetMembreNom(lastname);
                            if (firstname != null && firstname != "") clt.SetMembrePrenom(firstname);
                            if (mail != null && mail != "") clt.SetMembreMail(mail);
                            if (notes != null && notes != "") clt.SetMembreMemo(notes);
                            // optin 0 removes the member from diffusion list 32768 and any other
                            // value adds it, while a missing optin changes nothing. PrepareClient
                            // reads the same list back as the optin flag it sends.
                            if (optin != null)
                            {
                                if (optin == 0) clt.RemoveListDiffustion(32768);
                                else clt.AddListDiffusion(32768);
                            }
                            // Birthdays with a year of 1900 or earlier are ignored.
                            if (birthday != null)
                                if (birthday.Value.Year > 1900)
                                    clt.SetMembreDateDeNaissance(birthday);

                            if (clt.IsChanged())
                            {
                                if (clt.IsCreation()) ctx.Logs.Info("Importation du nouveau client {0}", mail);
                                else ctx.Logs.Info("Importation des changements pour le client {0}", mail);
                                clt.Sauvegarde(ctx);
                            }
                        }
                        catch (Exception ex) { ctx.Logs.Error(ex, "Erreur lors de l'importation du client {0}", mail); return false; }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Order record from the pulled changes. Import turns it into a point-of-sale sale with its
        /// lines, payments, vouchers and discounts, and closes any rounding gap so that the line
        /// total equals the payment total.
        /// </summary>
        [XmlRoot("order")]
        public class OrderImport
        {
            [XmlAttribute("id")]
            public int id;
            public string date;
            public string payment = "?";
            public string reference;
            public string mail;
            public decimal total_discounts_tax_incl;
            public decimal total_products_tax_incl;
            public decimal total_shipping_tax_incl;
            public decimal total_shipping_tax_rate;
            public decimal total_wrapping_tax_incl;
            public decimal total_wrapping_tax_rate;
            public decimal total_tax_incl;
            public decimal total_paid;
            [XmlArrayItem("voucher")]
            public Voucher[] vouchers;

            [XmlArrayItem("payment")]
            public Payment[] payments;
            [XmlArrayItem("product")]
            public Detail[] details;

            /// <summary>
            /// One order line. The sku attribute lands in ean and the ean13 attribute in gencode;
            /// Import matches them against code types 0 and 1 respectively.
            /// </summary>
            public class Detail
            {
                [XmlAttribute("sku")]
                public string ean = "";
                [XmlAttribute("ean13")]
                public string gencode = "";

                public string warehouse;
                public int qty;
                public decimal tax_rate;
                public decimal product_price_tax_incl;
                public decimal total_price_tax_incl;
            }

            /// <summary>
            /// One payment: the attributes carry type, date, transaction id and an optional
            /// foreign-currency amount, and the element text is the amount.
            /// </summary>
            public class Payment
            {
                [XmlAttribute("type")]
                public string type;
                [XmlAttribute("date")]
                public string date;
                [XmlAttribute("tid")]
                public string transactionId;
                [XmlAttribute("devise")]
                public decimal otherCurrencyAmount;
                [XmlText]
                public decimal amount;
            }

            /// <summary>
            /// Voucher use: a code attribute plus the amount as text. An empty code is booked as a
            /// till discount rather than a voucher.
            /// </summary>
            public class Voucher
            {
                [XmlAttribute("code")]
                public string code;
                [XmlText]
                public decimal amount;
            }

            /// <summary>
            /// Records without reference or lines are skipped. A tag built from site code, order id
            /// and reference is checked first, and nothing happens if a sale already carries it.
            /// The sale date is the first payment's date, else the order date, capped at now, and
            /// orders older than OrderBarrier months are ignored. Lines, shipping and wrapping are
            /// summed in calcTotal, and payments, vouchers and discounts in totalReg. The
            /// difference is booked as an extra discount or a miscellaneous line before saving.
            /// Returns false only when an exception was logged.
            /// </summary>
            public bool Import(LinkApi lnkApi, ContexteMetier ctx)
            {
                if (reference == null || details == null)
                    return true;

                var conf = lnkApi.Configuration;
                string libelle;
                using (ctx.Doing("Importation de la commande #{0}", reference))
                {
                    // The label carries the site code and order reference and becomes the text of
                    // the debit line.
                    libelle = $"Commande PrestaShop {conf.CodedNoSite} #{reference}";

                    try
                    {
                        // This full tag (site code, order id and reference) is what a later run
                        // checks to detect the order as already imported.
                        string tag = $"prestashop:{conf.CodedNoSite}/{id}-{reference}";
                        //commande déja importée ?
                        if (MetierDebit.LoadTag(ctx, tag, true, true).Count > 0)
                            return true;

                        // The order date text is parsed and converted to local time; localtime is
                        // used only in the log line below.
                        var dt = StringSQL.FromSQLDateTime(date);
                        var localtime = dt.ToLocalTime();

                        DateTime creadate = localtime;

                        //souvent la date du paiement est plus adaptée
                        if (payments != null)
                            foreach (var p in payments)
                            {
                                // Only the first payment's date is used, because the loop breaks
                                // after it.
                                dt = StringSQL.FromSQLDateTime(p.date);
                                creadate = dt.ToLocalTime();
                                break;
                            }

                        //compensation pour gérer les problème de clock ... ! 
                        if (creadate > DateTime.Now)
                            creadate = DateTime.Now;

                        // Example: with OrderBarrier 3, an order whose sale date is more than
                        // three months before now is skipped with a warning and still counted as
                        // success.
                        dt = DateTime.Now;
                        var limit_importation = dt.AddMonths(-conf.Config.OrderBarrier);
                        if (creadate < limit_importation)
                        {
                            ctx.Logs.Warning("La commande {0}/{1} a été ignorée car elle est trop ancienne ({2}, antériorité de {3} mois maximum)", id, reference, creadate.ToShortDateString(), conf.Config.OrderBarrier);
                            return true;
                        }

                        //commande a supprimer
                        if (creadate < DateTime.Now.AddMonths(-6))
                        {
                            // For orders older than six months, any sale tagged with the shorter
                            // site/id form also counts as already processed and stops the import.
                            tag = $"prestashop:{conf.CodedNoSite}/{id}";
                            var oldcommandes = MetierDebit.LoadTag(ctx, tag, true, true);
                            foreach (var o in oldcommandes)
                            {
                                ctx.Logs.Warning("La commande {0}/{1} a été ignorée car déja traitée il y a plus de 6 mois !", id, reference);
                                return true;
                            }
                        }

                        // Audit entry for the import, keyed by the tag and written before the sale
                        // is created.
                        ctx.Logs.NF525.Audit140_ImportationDonnees(tag, null);


                        // Creates the sale for the configured store and till at the computed date
                        // and saves it so the debit can be attached.
                        var ven = MetierJourneeVente.AutoCreateVente(ctx, creadate, conf.NoMagasinRef, (short)conf.CodeCaisse, InfoTicketVC: true);
                        ven.Sauvegarde(ctx);

                        ctx.Logs.Info($"Importation de la commande #{reference} du {localtime.ToShortDateString()} en date du {ven.GetEntVteDateVte().ToShortDateString()}");

                        // The debit is created under the configured seller.
                        var deb = ven.CreateDebit(ctx, conf.NoVendeur, false);

                        deb.SetLigVteLibelle(libelle);
                        deb.SetLigVteTag(tag);
                        deb.SetVenteInternet(true);

                        // A mail matching an existing member attaches that member's card. If no
                        // card got attached, a card of the configured type dated from the sale is
                        // created and attaching is tried again.
                        if (mail != null && mail.Trim() != "")
                        {
                            var clt = MetierClient.LoadMail(ctx, mail, null, false);
                            if (clt.GetMembreNoMembre() != null)
                            {
                                deb.AddCarte(ctx, null, clt.GetMembreNoMembre());

                                if (!deb.IsCarte())
                                {
                                    var carte = new MetierCarteClient(null);
                                    carte.SetCarteClientDateEmit(creadate);
                                    carte.SetCarteClientNoTypeCarte(ctx, conf.NoTypeCarte);
                                    carte.SetCarteClientNoMembre(clt.GetMembreNoMembre());
                                    carte.Sauvegarde(ctx, false);
                                    deb.AddCarte(ctx, null, clt.GetMembreNoMembre());
                                }
                            }
                        }

                        // calcTotal accumulates line totals as the shop computed them, shipping
                        // and wrapping included.
                        decimal calcTotal = 0M;

                        foreach (var d in this.details)
                        {
                            int eantype = -1;
                            string code_found = null;
                            // Quotes are doubled because both codes are embedded directly in the
                            // SQL text.
                            var ean = (d.ean ?? "").Replace("'", "''");
                            var gencode = (d.gencode ?? "").Replace("'", "''");
                            //rechercher le code article
                            ctx.SQLReader($@"SELECT c.type, c.code, cc.no_critmod, cc.no_libtaille                                            
                                            FROM code AS c
                                            LEFT JOIN critcode AS cc ON (cc.no_code = c.no_code)
                                            LEFT JOIN libtaille AS lt USING(no_libtaille)
                                            LEFT JOIN critmod AS cr ON (cr.no_critmod = cc.no_critmod)
                                            LEFT JOIN modele AS m ON (m.no_modele = cr.no_modele)
                                            WHERE ((c.type = 0 AND c.code = '{ean}') OR (c.type = 1 AND c.code = '{gencode}')) AND cc.no_critmod IS NOT NULL AND cc.no_libtaille IS NOT NULL AND lt.libelle <> '.' AND lt.libelle <> ''", result =>
                            {
                                //on est obligé de compléter notre message venant de la boutique, code spécifique pour gérer ça...
                                if (eantype != 0) //eean 0 n'est pas reprenable
                                {
                                    // Rows may come in any order. Once a type-0 code has been
                                    // stored, later rows are ignored, while type-1 rows keep
                                    // replacing each other, so a reference code beats an EAN. Only
                                    // codes tied to a critmod and to a size whose label is neither
                                    // "." nor empty qualify.
                                    eantype = result.DataReader.GetInt16(0);
                                    code_found = result.DataReader.GetString(1).Trim();
                                }
                            });

                            //si c'est une REF article, pas de problème, si c'est un EAN, il faut que l'import le prévienne...
                            if (code_found == null)
                            {
                                // No local code was found, so the shop's own values are used
                                // instead, gencode before ean.
                                code_found = d.gencode;

                                if (code_found == null || code_found.Trim() == "")
                                    code_found = d.ean;
                            }

                            MetierDebit.DetVte a;
                            // Without any code the line goes to the configured miscellaneous
                            // product at the unit price. Otherwise the found code is added as a
                            // stock article.
                            if (code_found == null || code_found.Trim() == "")
                            {
                                a = deb.AddDetail(ctx, conf.RFS_Divers.No, d.qty, d.product_price_tax_incl, null, null);
                            }
                            else
                                a = deb.AddDetail(ctx, code_found, TAction.ArticleStock, d.qty, d.product_price_tax_incl);

                            // Tax factor from a percentage: a tax_rate of 20 gives 1.20.
                            a.Taxe1 = 1M + (d.tax_rate / 100M);

                            // The shop's rounded line total overrides the computed price, so
                            // calcTotal follows the shop's figures: three units at 19.999 with a
                            // total of 59.997 give 60.00.
                            a.PVT = Math.Round(d.total_price_tax_incl, 2);
                            calcTotal += a.PVT;
                        }

                        // Shipping becomes one line on the configured shipping product with its
                        // own tax factor. A zero amount adds nothing, and wrapping below follows
                        // the same rule.
                        if (total_shipping_tax_incl != 0M)
                        {
                            var pdt = deb.AddDetail(ctx, conf.RFS_FraisDePort.No, 1, total_shipping_tax_incl);
                            pdt.Taxe1 = 1M + (total_shipping_tax_rate / 100M);

                            calcTotal += pdt.PVT;
                        }

                        if (total_wrapping_tax_incl != 0M)
                        {
                            var pdt = deb.AddDetail(ctx, conf.RFS_Emballage.No, 1, total_wrapping_tax_incl);
                            pdt.Taxe1 = 1M + (total_wrapping_tax_rate / 100M);
                            calcTotal += pdt.PVT;
                        }



                        // totalReg accumulates everything on the payment side: payments, vouchers
                        // and discounts.
                        decimal totalReg = 0M;

                        // Without detailed payments, one synthetic payment of total_paid, dated
                        // like the order and typed with the order's payment label, stands in.
                        if (payments == null || payments.Length < 1)
                        {
                            payments = new Payment[]{
                                new Payment{ date = date, amount = total_paid, type = payment}
                            };
                        }

                        foreach (var pm in payments)
                        {
                            // Each payment type is mapped to a local payment mode by
                            // configuration. A transaction id is copied when present.
                            var reg = conf.GetNoReglementFor(ctx, pm.type);
                            var modreg = deb.AddModReg(reg, pm.amount);
                            if (pm.transactionId != null && pm.transactionId != "")
                                modreg.TransacId = pm.transactionId;

                            // A nonzero otherCurrencyAmount is recorded together with the local
                            // amount.
                            if (pm.otherCurrencyAmount != 0)
                                modreg.SetDevise(pm.otherCurrencyAmount, pm.amount);

                            totalReg += pm.amount;
                        }

                        if (vouchers != null)
                            foreach (var v in vouchers)
                            {
                                // Code-less vouchers are booked as a till discount. Coded ones
                                // first try the matching local voucher and fall back to the
                                // generic voucher mode; in both cases CancelEvRg runs and the
                                // amount is then forced to the shop's value.
                                if (v.code == null || v.code == "")
                                {
                                    deb.AddModReg(conf.GetNoReglementFor(ctx, "remise_caisse"), v.amount);
                                    totalReg += v.amount;
                                }
                                else
                                {
                                    var modreg = deb.AddBonModReg(ctx, v.code);
                                    if (modreg == null)
                                        modreg = deb.AddModReg(conf.GetNoReglementFor(ctx, "voucher"), v.amount);

                                    modreg.CancelEvRg();
                                    modreg.Rg = v.amount;
                                    totalReg += v.amount;

                                }
                            }


                        // Cart discounts are booked as a further till-discount payment.
                        if (total_discounts_tax_incl != 0)
                        {
                            deb.AddModReg(conf.GetNoReglementFor(ctx, "remise_caisse"), total_discounts_tax_incl);
                            totalReg += total_discounts_tax_incl;
                        }

                        // Both totals are rounded to two decimals before the comparison, so
                        // differences below a cent are ignored.
                        calcTotal = Math.Round(calcTotal, 2);
                        //vérification du calcul du total comme dans le caisse
                        totalReg = Math.Round(totalReg, 2);

                        // Balancing trace: lines of 100.00 against payments of 95.00 add a 5.00
                        // till discount; lines of 100.00 against payments of 102.00 add a 2.00
                        // miscellaneous line.
                        if (calcTotal != totalReg)
                        {
                            if (totalReg < calcTotal)
                            {
                                deb.AddModReg(conf.GetNoReglementFor(ctx, "remise_caisse"), calcTotal - totalReg);
                            }
                            else
                            {
                                deb.AddDetail(ctx, conf.RFS_Divers.No, 1, totalReg - calcTotal);
                            }
                        }

                        // Records the origin software name on the debit, then saves it.
                        deb.SetNomLogiciel("PrestaShop LinkApi");
                        deb.Sauvegarde(ctx, false);
                    }
                    catch (Exception ex)
                    {
                        ctx.Logs.Error(ex, "Erreur lors de l'importation de la commande #{0}", reference);
                        return false;
                    }
                }
                return true;
            }
        }


        /// <summary>
        /// Common base for items that carry a number and write themselves as XML, so categories and
        /// theme tags can share the Themes list and the IsAlreadyInList duplicate check.
        /// </summary>
        abstract class InfoNoRenderer
        {
            public string No;
            public abstract void Render(XmlWriter xmlOutput);
        }

        /// <summary>
        /// One of the four levels of an article. Render writes nothing without a label. Otherwise
        /// it writes the label under Elt (lvl1 to lvl4) with an optional color attribute, then the
        /// generic name, if any, under "g_" + Elt with the same color.
        /// </summary>
        class InfoNiveau
        {
            public string Elt;
            public string No;
            public string Libelle;
            public string GenericName;
            public string Couleur;

            public InfoNiveau(string elt, string no, string libelle, string generic_name, string color)
            {
                this.Elt = elt;
                this.No = no;
                this.Libelle = libelle;
                this.GenericName = generic_name;
                this.Couleur = color;
            }

            public void Render(XmlWriter xmlOutput)
            {
                if (Libelle == null || Libelle == "")
                    return;

                xmlOutput.WriteStartElement(Elt);
                if (Couleur != null && Couleur != "")
                    xmlOutput.WriteAttributeString("color", Couleur);
                xmlOutput.WriteString(Libelle);
                xmlOutput.WriteEndElement();

                if (GenericName != "" && GenericName != null)
                {
                    xmlOutput.WriteStartElement("g_" + this.Elt);
                    if (Couleur != null && Couleur != "")
                        xmlOutput.WriteAttributeString("color", Couleur);
                    xmlOutput.WriteString(GenericName);
                    xmlOutput.WriteEndElement();
                }
            }
        }


        /// <summary>
        /// Category node with an optional parent. Render nests the parent's full element inside the
        /// child's, so a third-level node writes three nested category elements. A node without a
        /// label writes nothing, and then none of its ancestors either.
        /// </summary>
        class InfoCategory : InfoNoRenderer
        {
            public InfoCategory Parent;
            public string Elt;
            public string Libelle;
            public bool Published;

            public InfoCategory(string elt, string no, string libelle, InfoCategory parent = null)
            {
                this.Elt = elt;
                this.No = no;
                this.Libelle = libelle;
                this.Parent = parent;
            }

            /// <summary>
            /// Publishing a node also publishes every ancestor, so PrepareClassification sends the
            /// whole path up to the root.
            /// </summary>
            public void SetPublished()
            {
                Published = true;

                if (Parent != null)
                    Parent.SetPublished();
            }

            public override void Render(XmlWriter xmlOutput)
            {
                if (Libelle == null || Libelle == "")
                    return;

                xmlOutput.WriteStartElement("category");
                xmlOutput.WriteAttributeString("type", Elt);
                xmlOutput.WriteAttributeString("ref", No);

                // The parent is written inside this element, before the child's own name.
                if (Parent != null)
                    Parent.Render(xmlOutput);

                xmlOutput.WriteElementString("name", Libelle);
                xmlOutput.WriteEndElement();
            }
        }


        /// <summary>
        /// Referenced label such as a brand, tag or tag group. With a parent, the parent is
        /// rendered inside and the label follows as a name element. Without a parent, the label is
        /// a name element or bare text depending on DisplayNameTag. Deleted adds deleted="1" and
        /// drops the label, but a parent is still written.
        /// </summary>
        class InfoRefLib : InfoNoRenderer
        {
            public InfoRefLib Parent;
            public string Elt;
            public string Libelle;
            public bool DisplayNameTag;
            public bool Deleted;

            public InfoRefLib(string elt, string no, string libelle, InfoRefLib parent = null, bool displayNameTag = false)
            {
                this.Elt = elt;
                this.No = no;
                this.Libelle = libelle;
                this.Parent = parent;

                this.DisplayNameTag = displayNameTag;
            }

            public override void Render(XmlWriter xmlOutput)
            {
                if (Libelle == null || Libelle == "")
                    return;

                xmlOutput.WriteStartElement(Elt);
                xmlOutput.WriteAttributeString("ref", No);
                if (Deleted) xmlOutput.WriteAttributeString("deleted", "1");

                if (Parent != null)
                {
                    Parent.Render(xmlOutput);
                    if (!Deleted)
                        xmlOutput.WriteElementString("name", Libelle);
                }
                else
                {
                    if (!Deleted)
                    {
                        if (DisplayNameTag)
                            xmlOutput.WriteElementString("name", Libelle);
                        else xmlOutput.WriteString(Libelle);
                    }
                }

                xmlOutput.WriteEndElement();
            }
        }

        /// <summary>
        /// Builds the incremental filter for one element. The constructor takes the database's UTC
        /// time minus Accuracy minutes as the next watermark, and builds a GREATEST of the given
        /// modification columns. GetSQLWhere compares that GREATEST with the current watermark, and
        /// Commit stores the captured time. Because the time is captured before the query and
        /// backed off by four minutes, rows changed during the run or stamped by a slightly slow
        /// clock are selected again next time rather than missed.
        /// </summary>
        class Syncer
        {
            SyncInfo _SyncInfo;
            string[] _SQLLastModifFields;
            string _SQLLastModifBuiltField;
            string _CurrentTime;

            public SyncInfo SyncInfo
            {
                get => _SyncInfo;
            }

            int Accuracy = 4;

            public Syncer(ContexteMetier ctx, SyncInfo syncInfo, params string[] SQLLastModifFields)
            {
                // The query returns a single row; the loop just keeps its text.
                foreach (var channel in ctx.SqlList<string>("SELECT ((current_timestamp AT TIME ZONE 'UTC') - INTERVAL '" + Accuracy + " minutes')::TEXT"))
                    this._CurrentTime = channel;

                _SyncInfo = syncInfo;
                this._SQLLastModifFields = SQLLastModifFields;
                var sb = new StringBuilder();
                sb.Append("GREATEST(");
                // Bare aliases get ".t_lastmodif" and dotted names are used as written, so ("b",
                // "m") gives GREATEST(b.t_lastmodif, m.t_lastmodif)::TEXT. The trailing ", " is
                // removed after the loop, which requires at least one field.
                foreach (var f in this._SQLLastModifFields)
                {
                    if (!f.Contains("."))
                    {
                        sb.Append(f);
                        sb.Append(".t_lastmodif");
                    }
                    else sb.Append(f);

                    sb.Append(", ");
                }
                sb.Remove(sb.Length - 2, 2);
                sb.Append(")::TEXT");
                this._SQLLastModifBuiltField = sb.ToString();
            }

            /// <summary>
            /// Gives, for example, (GREATEST(b.t_lastmodif, m.t_lastmodif)::TEXT &gt; 'LM'). The
            /// comparison is textual, and PostgreSQL's GREATEST ignores NULLs, so a missing LEFT
            /// JOINed row does not hide a change on the base row.
            /// </summary>
            public string GetSQLWhere()
            {
                return $"({_SQLLastModifBuiltField} > '{_SyncInfo.LM}')";
            }

            /// <summary>
            /// Call only after the rows selected by GetSQLWhere have been written. The new value
            /// stays in memory until SaveSyncInfos runs.
            /// </summary>
            public void Commit()
            {
                //une sécurité pour éviter d'avoir le périphérique hors temps...
                _SyncInfo.LM = _CurrentTime;
            }

        }

        /// <summary>
        /// One article row of a model from the catalog query. An unpublished row keeps only sku and
        /// ean and renders as deleted. A published one also carries levels, size, location, prices
        /// and photos.
        /// </summary>
        class InfoDeclinaison
        {
            public string Reference;
            public string Ean;
            public string Taille;
            public int TailleOrdre;
            /// <summary>
            /// Four entries, one per level, filled only for published rows; Render iterates them
            /// only in that case.
            /// </summary>
            public InfoNiveau[] Niveaux = new InfoNiveau[4];
            public decimal PA;
            public decimal PVA;
            public string Zonage;
            public string PhotosList;
            public bool Published;

            public InfoDeclinaison(LinkApi lnkApi, IDataReader data, PhotosManager photoManager)
            {
                Published = data.GetBoolean("published");
                Reference = data.GetString("ref");
                Ean = data.GetString("ean13");

                if (Published)
                {
                    // Size labels are upper-cased, and lt_ordre becomes the size position
                    // attribute.
                    Taille = data.GetString("lt_libelle").ToUpper();
                    TailleOrdre = data.GetInt32("lt_ordre");

                    // Fills lvl1 to lvl4 from the niv1_ to niv4_ columns, preferring the site
                    // label over the base label for the displayed text.
                    for (int i = 0; i < 4; i++)
                    {
                        var p = "niv" + (i + 1) + "_";
                        Niveaux[i] = new InfoNiveau("lvl" + (i + 1), data.GetString(p + "no_niveau" + (i + 1)),
                            data.GetFirstNonEmpty(new[] { "si" + p + "libelle", p + "libelle" }).UcFirst(),
                            data.GetString("si" + p + "generic_name").UcFirst(),
                            data.GetString("si" + p + "code_couleur"));
                    }

                    // Unless DontManagePrice is set, the selling price is sent without tax: a pva
                    // of 120 with a 0.20 rate gives 100.
                    if ((lnkApi.Configuration._SpecificConfig.Options & PrestaShopSyncOptions.DontManagePrice) == 0)
                        PVA = data.GetDecimal("art_pva") / (1 + lnkApi.GetTauxTVA(data.GetString("mo_taxes")));

                    // The purchase price is read only when the PrivacyMode option bit is set.
                    if ((lnkApi.Configuration._SpecificConfig.Options & PrestaShopSyncOptions.PrivacyMode) > 0)
                        PA = data.GetDecimal("art_paht");

                    // A critmod location wins, and a blank one falls back to the model location.
                    Zonage = data.GetString("crit_zonage");
                    if (Zonage == null || Zonage.Trim() == "")
                        Zonage = data.GetString("mo_zonage");

                    // Photo ids are written and queued in the shared PhotosManager only when the
                    // shop accepts photos.
                    if (lnkApi._Informations.accept_photos > 0)
                    {
                        PhotosList = data.GetString("photos");
                        photoManager.Add(PhotosList);
                    }
                }
            }

            public void Render(XmlWriter xmlOutput)
            {
                xmlOutput.WriteStartElement("article");
                xmlOutput.WriteAttributeString("sku", Reference);
                if (Ean != null && Ean != "")
                    xmlOutput.WriteAttributeString("ean", Ean);

                if (Published)
                {
                    foreach (var n in Niveaux)
                    {
                        // Levels whose number is "16384" are not written.
                        if (n.No != "16384")
                            n.Render(xmlOutput);
                    }

                    xmlOutput.WriteStartElement("size");
                    xmlOutput.WriteAttributeString("position", TailleOrdre + "");
                    xmlOutput.WriteString(Taille);
                    xmlOutput.WriteEndElement();

                    if (Zonage != null)
                        xmlOutput.WriteElementString("location", Zonage.Trim());

                    // Prices are written with five decimals in invariant culture and only when
                    // positive, so an unset price sends no element.
                    if (PA > 0)
                        xmlOutput.WriteElementString("wp", PA.ToString("F5", CultureInfo.InvariantCulture));

                    if (PVA > 0)
                        xmlOutput.WriteElementString("sp", PVA.ToString("F5", CultureInfo.InvariantCulture));

                    // Written even when the list is null, which gives an empty photos element.
                    xmlOutput.WriteElementString("photos", PhotosList);
                }
                else
                {
                    xmlOutput.WriteAttributeString("deleted", "1");
                }
                xmlOutput.WriteEndElement();
            }
        }

        /// <summary>
        /// One product as sent to the shop. It is built from the first catalog row of its key and
        /// extended by Add for every following row with the same key. No is that key: the model
        /// number, or the model number plus the configured level numbers, so one model can become
        /// several products.
        /// </summary>
        class InfoModele
        {
            /// <summary>
            /// Kept so that Add can build InfoDeclinaison rows with the same configuration and the
            /// same photo set.
            /// </summary>
            private LinkApi LnkApi;
            private PhotosManager PhotoManager;

            public string No;
            public string NoModele;
            public TypeModeles TypeModele;
            public string CodeModele;
            public string Libelle;
            public InfoRefLib Marque;
            public int[] Volume;
            public int Poids;
            public DateTime? DateFirstPublish;
            public string NoGroupeTaxes;
            public string CodePaysTaxes;
            public decimal TauxTaxe;
            public decimal Ecotaxe;

            public readonly List<InfoCategory> Categories = new List<InfoCategory>();
            public readonly List<InfoCategory> Collections = new List<InfoCategory>();
            public readonly List<InfoCategory> Saisons = new List<InfoCategory>();
            public readonly List<InfoNoRenderer> Themes = new List<InfoNoRenderer>();

            public readonly List<InfoDeclinaison> Declinaisons = new List<InfoDeclinaison>();
            public string Zonage;
            public string MetaDescription;
            public string Description;
            public string GrilleTaille;

            /// <summary>
            /// Duplicate check by number, so that a model's collections and seasons appear only
            /// once even though every article row repeats them.
            /// </summary>
            static bool IsAlreadyInList(IEnumerable<InfoNoRenderer> list, string no)
            {
                if (list != null)
                    foreach (var v in list)
                        if (v.No == no)
                            return true;

                return false;
            }

            /// <summary>
            /// Reads the product-level columns once. With a model definition, each configured
            /// level's label is appended to CodeModele (code "A" with level label "B" gives "A -
            /// B"), and also to Libelle with a space when ConcatenateLevelsInName is set. It also
            /// builds the brand, the four categories, the classification node and the themes list.
            /// </summary>
            internal InfoModele(LinkApi lnkApi, IDataReader data, PhotosManager photoManager, ClassificationManager classificationManager)
            {
                LnkApi = lnkApi;
                PhotoManager = photoManager;
                No = data.GetString("no");
                NoModele = data.GetString("mo_no_modele");
                CodeModele = data.GetString("mo_code_modele");
                // Label fallback order: site label, then model label, then model code.
                Libelle = data.GetFirstNonEmpty(new[] { "simo_libelle", "mo_libelle", "mo_code_modele" });
                GrilleTaille = data.GetString("grtaille_libelle");

                //ajouter les données des niveaux dans le code du modele
                if (lnkApi.Configuration._SpecificConfig._ModeleDefinition != null && lnkApi.Configuration._SpecificConfig._ModeleDefinition.Length > 0)
                {
                    foreach (var nc in lnkApi.Configuration._SpecificConfig._ModeleDefinition)
                    {
                        var prefix = data.GetFirstNonEmpty(new[] { "siniv" + nc + "_libelle", "niv" + nc + "_libelle" });
                        if (prefix != null && prefix.Trim() != "")
                            CodeModele += " - " + prefix.Trim();
                    }

                    if ((lnkApi.Configuration._SpecificConfig.Options & PrestaShopSyncOptions.ConcatenateLevelsInName) == PrestaShopSyncOptions.ConcatenateLevelsInName)
                        foreach (var nc in lnkApi.Configuration._SpecificConfig._ModeleDefinition)
                        {
                            var prefix = data.GetFirstNonEmpty(new[] { "siniv" + nc + "_libelle", "niv" + nc + "_libelle" });

                            if (prefix != null && prefix.Trim() != "")
                                Libelle += " " + prefix.Trim();
                        }
                }

                //marque
                Marque = new InfoRefLib("manufacturer", data.GetString("ma_no_marque"), data.GetFirstNonEmpty(new[] { "sima_libelle", "ma_nom" }));

                //categories
                Categories.Add(new InfoCategory("c1", data.GetString("cat1_no_categorie1"), data.GetFirstNonEmpty("sicat1_libelle", "cat1_libelle")));
                Categories.Add(new InfoCategory("c2", data.GetString("cat2_no_categorie2"), data.GetFirstNonEmpty("sicat2_libelle", "cat2_libelle")));
                Categories.Add(new InfoCategory("c3", data.GetString("cat3_no_categorie3"), data.GetFirstNonEmpty("sicat3_libelle", "cat3_libelle")));
                Categories.Add(new InfoCategory("c4", data.GetString("cat4_no_categorie4"), data.GetFirstNonEmpty("sicat4_libelle", "cat4_libelle")));

                // The classification node comes from the shared tree, so it carries its parents,
                // and Render nests them inside the product.
                var cat = classificationManager.GetInfoCategory(data.GetString("mo_no_classification"));
                if (cat != null) Categories.Add(cat);

                // Themes arrive as ¤-separated entries of seven ;-separated fields, in the order
                // of the SQL CONCAT: theme number, quarantine, label, site label, group number,
                // group quarantine and group label. The SQL replaces semicolons inside labels with
                // commas, and entries with any other field count are skipped.
                var themelist = data.GetString("themes");
                if (themelist != null)
                {
                    foreach (var t in themelist.Split('¤'))
                    {
                        var th = t.Split(';');
                        if (th.Length == 7)
                        {
                            var g = new InfoRefLib("grouptag", th[4], th[6], null, true);
                            // A group whose quarantine field is anything but "0" is sent as
                            // deleted.
                            g.Deleted = th[5] != "0";
                            var themetag = new InfoRefLib("tag", th[0], FormatString.PremiereChaineNonVide(new[] { th[3], th[2] }), g, true);
                            Themes.Add(themetag);
                        }
                    }
                }

                // Volume is an integer array or null. A null weight leaves Poids at 0, which
                // Render omits.
                Volume = data.GetValue("mo_volume") as int[];
                if (data.GetValue("mo_poids") != null)
                    Poids = data.GetInt32("mo_poids");

                CodePaysTaxes = lnkApi.Configuration.PaysMagRefISOCode;
                var ctype = data.GetString("mo_taxes");
                // The tax group number is mapped by configuration to the shop's tax rule id, and
                // CodePaysTaxes names the reference store's country.
                NoGroupeTaxes = lnkApi.Configuration._SpecificConfig.GetGroupeTaxeOnPrestaShop(Convert.ToInt64(ctype));
                // TauxTaxe is the percentage: a 0.20 rate becomes 20, written with two decimals in
                // the vat element.
                TauxTaxe = lnkApi.GetTauxTVA(ctype) * 100;
                Ecotaxe = data.GetDecimal("mo_ecotaxeht");

                MetaDescription = data.GetString("simo_summary");
                Description = data.GetString("simo_description");

                // The model flags become TypeModele, and the Service bit makes Render write a
                // service type.
                TypeModele = (TypeModeles)data.GetInt32("mo_flag");
                Zonage = data.GetString("mo_zonage");
            }

            /// <summary>
            /// Adds one article row. Collections and seasons are added once each, and
            /// DateFirstPublish keeps the latest publish date seen across rows. That date comes
            /// from date_publish, falls back to date_first_publish when the year is 2010 or
            /// earlier, and is pinned to a fixed floor when it is still 2000 or earlier.
            /// </summary>
            public void Add(IDataReader data)
            {
                if (!IsAlreadyInList(Collections, data.GetString("col_no_collection")))
                    Collections.Add(new InfoCategory("collection", data.GetString("col_no_collection"), data.GetFirstNonEmpty(new[] { "col_libelle" })));

                if (!IsAlreadyInList(Saisons, data.GetString("saison_no_saison")))
                    Saisons.Add(new InfoCategory("season", data.GetString("saison_no_saison"), data.GetFirstNonEmpty(new[] { "saison_libelle" })));

                DateTime publishMod = StringSQL.FromSQLDateTime(data.GetString("date_publish") ?? "2001-01-01 00:00:00");
                if (publishMod.Year <= 2010)
                    publishMod = StringSQL.FromSQLDateTime(data.GetString("date_first_publish") ?? "2001-01-01 00:00:00");
                if (publishMod.Year <= 2000)
                    publishMod = new DateTime(2000, 1, 1);

                if (!DateFirstPublish.HasValue || publishMod > DateFirstPublish.Value)
                    DateFirstPublish = publishMod;

                this.Declinaisons.Add(new InfoDeclinaison(this.LnkApi, data, this.PhotoManager));
            }

            /// <summary>
            /// The product block is written only when at least one article is published; otherwise
            /// only the articles list goes out, each article marked deleted. Dimensions are
            /// Volume[1], Volume[2] and Volume[0] divided by 10 (250 becomes 25.00), and the weight
            /// is Poids divided by 1000 (1500 becomes 1.50).
            /// </summary>
            public void Render(XmlWriter xmlOutput)
            {
                bool published = false;
                foreach (var d in Declinaisons)
                    published |= d.Published;

                xmlOutput.WriteStartElement("product");

                if (published)
                {
                    xmlOutput.WriteAttributeString("group", this.NoModele);
                    // The reference is sent upper-cased, and group carries the model number shared
                    // by every key of that model.
                    xmlOutput.WriteElementString("reference", this.CodeModele.ToUpper());
                    xmlOutput.WriteElementString("name", this.Libelle);
                    if ((this.TypeModele & TypeModeles.Service) > 0)
                        xmlOutput.WriteElementString("type", "service");

                    if (this.Zonage != null)
                        xmlOutput.WriteElementString("location", this.Zonage.Trim());

                    if (this.DateFirstPublish != null)
                        xmlOutput.WriteElementString("date_add", this.DateFirstPublish.Value.ToString("yyyy-MM-dd") + " 00:00:00");

                    if (this.GrilleTaille != null)
                        xmlOutput.WriteElementString("sizegrid", this.GrilleTaille);

                    // Brand, categories, seasons, collections and themes are written nested inside
                    // the product element.
                    Marque.Render(xmlOutput);

                    foreach (var c in Categories) c.Render(xmlOutput);
                    foreach (var c in Saisons) c.Render(xmlOutput);
                    foreach (var c in Collections) c.Render(xmlOutput);
                    foreach (var c in Themes) c.Render(xmlOutput);

                    if (this.Volume != null)
                    {
                        // Dimensions are written only if at least one of the three values is
                        // nonzero.
                        if (this.Volume[0] != 0 || this.Volume[1] != 0 || this.Volume[2] != 0)
                        {
                            xmlOutput.WriteElementString("width", (this.Volume[1] / 10M).ToString("F2", CultureInfo.InvariantCulture));
                            xmlOutput.WriteElementString("height", (this.Volume[2] / 10M).ToString("F2", CultureInfo.InvariantCulture));
                            xmlOutput.WriteElementString("depth", (this.Volume[0] / 10M).ToString("F2", CultureInfo.InvariantCulture));
                        }
                    }

                    if (this.Poids != 0)
                        xmlOutput.WriteElementString("weight", ((this.Poids) / 1000M).ToString("F2", CultureInfo.InvariantCulture));

                    xmlOutput.WriteStartElement("vat");
                    xmlOutput.WriteAttributeString("country", this.CodePaysTaxes);
                    if (this.NoGroupeTaxes != "" && this.NoGroupeTaxes != null)
                        xmlOutput.WriteAttributeString("rule", this.NoGroupeTaxes);
                    xmlOutput.WriteString(this.TauxTaxe.ToString("F2", CultureInfo.InvariantCulture));
                    xmlOutput.WriteEndElement();

                    xmlOutput.WriteElementString("ecotax", this.Ecotaxe.ToString("F5", CultureInfo.InvariantCulture));

                    xmlOutput.WriteElementString("meta", this.MetaDescription);
                    xmlOutput.WriteElementString("description", this.Description);
                }

                // Articles are always written, so an unpublished product still tells the shop
                // which articles to delete.
                xmlOutput.WriteStartElement("articles");
                foreach (var d in Declinaisons)
                    d.Render(xmlOutput);
                xmlOutput.WriteEndElement();

                xmlOutput.WriteEndElement();
            }
        }

        /// <summary>
        /// Loads rates once per instance for the reference store's country. For each tax group it
        /// keeps the highest current rate among order-1 taxes that are out of quarantine and inside
        /// their validity window. Rates are stored as returned, and callers divide prices by 1 +
        /// rate.
        /// </summary>
        void LoadTauxTVA(ContexteMetier ctx)
        {
            if (_TauxTaxes == null)
            {
                _TauxTaxes = new Dictionary<string, decimal>();
                ctx.SQLReader($@"SELECT t.no_groupe_taxe AS id, MAX(tt.taux) AS tx FROM tauxtaxe AS tt LEFT JOIN taxe AS t ON (t.no_taxe = tt.no_taxe) WHERE tt.quarantaine = 0 AND NOW() >= tt.date_debut AND NOW() < tt.date_fin AND t.no_pays = {this.Configuration.NoPaysMagRef} AND t.ordre = 1 AND t.quarantaine = 0 GROUP BY t.no_groupe_taxe", row =>
                {
                    // The GROUP BY yields one row per group, so Add never meets a duplicate key.
                    _TauxTaxes.Add(row.DataReader.GetString("id"), row.DataReader.GetDecimal("tx"));
                });
            }
        }

        /// <summary>
        /// A missing group gives 0, so prices in it pass through unchanged. Calling this before
        /// LoadTauxTVA throws.
        /// </summary>
        decimal GetTauxTVA(string noGroupTaxes)
        {
            if (_TauxTaxes == null)
                throw new Exception("les taxes n'ont pas été préchargées");
            if (_TauxTaxes.ContainsKey(noGroupTaxes)) return _TauxTaxes[noGroupTaxes]; else return 0.0M;
        }


        //outil pour détecter les critmods ayant été publiés correctement pour ne pas envoyer de déclinaisons incorrectes au site
        string GetSQLPublishedProducts(string sqlFieldSelect = "critmod.no_critmod", string sqlWhere = null, string leftJoinAdd = null)
        {
            // Builds the article filter for this site: articles of the reference store with a
            // positive price, no quarantine anywhere in the chain, a real size label and
            // si_critmod.published > 0. The LEFT JOINs act as inner joins here, because a missing
            // joined row has a NULL quarantine and fails "= 0". Callers use it as an IN subquery
            // to compute published flags, with sqlWhere appended as an extra AND condition.
            var sql = $@"SELECT DISTINCT {sqlFieldSelect} 
                    FROM article 
                    LEFT JOIN critmod ON (critmod.no_critmod = article.no_critmod)
                    LEFT JOIN modele ON (modele.no_modele = critmod.no_modele)
                    LEFT JOIN si_critmod ON (si_critmod.no_critmod = critmod.no_critmod AND si_critmod.no_si_site = {Configuration.NoSite})
                    LEFT JOIN libtaille ON (libtaille.no_libtaille = article.no_libtaille)
                    LEFT JOIN classification ON (classification.no_classification = modele.no_classification)                    
                    LEFT JOIN categorie1 ON (categorie1.no_categorie1 = modele.no_categorie1)
                    LEFT JOIN categorie2 ON (categorie2.no_categorie2 = modele.no_categorie2)
                    LEFT JOIN categorie3 ON (categorie3.no_categorie3 = modele.no_categorie3)
                    LEFT JOIN categorie4 ON (categorie4.no_categorie4 = modele.no_categorie4)
                    LEFT JOIN collection ON (collection.no_collection = critmod.no_collection)
                    LEFT JOIN saison ON (saison.no_saison = critmod.no_saison)
                    LEFT JOIN niveau1 ON (niveau1.no_niveau1 = critmod.no_niveau1)
                    LEFT JOIN niveau2 ON (niveau2.no_niveau2 = critmod.no_niveau2)
                    LEFT JOIN niveau3 ON (niveau3.no_niveau3 = critmod.no_niveau3)
                    LEFT JOIN niveau4 ON (niveau4.no_niveau4 = critmod.no_niveau4)
                    {leftJoinAdd}
                    WHERE
                        article.quarantaine = 0 AND critmod.quarantaine = 0 AND modele.quarantaine = 0 AND si_critmod.published > 0 AND
                        libtaille.quarantaine = 0 AND libtaille.libelle <> '.' AND libtaille.libelle <> '' AND
                        article.no_magasin = {Configuration.NoMagasinRef} AND article.pva > 0 AND collection.quarantaine = 0 AND saison.quarantaine = 0 AND 
                        classification.quarantaine = 0 AND
                        niveau1.quarantaine = 0 AND niveau2.quarantaine = 0 AND niveau3.quarantaine = 0 AND niveau4.quarantaine = 0 AND
                        categorie1.quarantaine = 0 AND categorie2.quarantaine = 0 AND categorie3.quarantaine = 0 AND categorie4.quarantaine = 0                        
                    ";
            if (sqlWhere != null)
                sql += " AND (" + sqlWhere + ")";

            return sql;
        }

        //outil pour détecter les critmods ayant été publiés correctement pour ne pas envoyer de déclinaisons incorrectes au site
        string GetSQLCompatibleProducts(string sqlFieldSelect = "critmod.no_critmod", string sqlWhere = null, string leftJoinAdd = null)
        {
            // Same filter as GetSQLPublishedProducts without the site's published flag, so
            // promotions are computed for every sellable article whether or not the article is
            // published.
            var sql = $@"SELECT DISTINCT {sqlFieldSelect} 
                    FROM article 
                    LEFT JOIN critmod ON (critmod.no_critmod = article.no_critmod)
                    LEFT JOIN modele ON (modele.no_modele = critmod.no_modele)
                    LEFT JOIN libtaille ON (libtaille.no_libtaille = article.no_libtaille)
                    LEFT JOIN classification ON (classification.no_classification = modele.no_classification)                    
                    LEFT JOIN categorie1 ON (categorie1.no_categorie1 = modele.no_categorie1)
                    LEFT JOIN categorie2 ON (categorie2.no_categorie2 = modele.no_categorie2)
                    LEFT JOIN categorie3 ON (categorie3.no_categorie3 = modele.no_categorie3)
                    LEFT JOIN categorie4 ON (categorie4.no_categorie4 = modele.no_categorie4)
                    LEFT JOIN collection ON (collection.no_collection = critmod.no_collection)
                    LEFT JOIN saison ON (saison.no_saison = critmod.no_saison)
                    LEFT JOIN niveau1 ON (niveau1.no_niveau1 = critmod.no_niveau1)
                    LEFT JOIN niveau2 ON (niveau2.no_niveau2 = critmod.no_niveau2)
                    LEFT JOIN niveau3 ON (niveau3.no_niveau3 = critmod.no_niveau3)
                    LEFT JOIN niveau4 ON (niveau4.no_niveau4 = critmod.no_niveau4)
                    {leftJoinAdd}
                    WHERE
                        article.quarantaine = 0 AND critmod.quarantaine = 0 AND modele.quarantaine = 0 AND
                        libtaille.quarantaine = 0 AND libtaille.libelle <> '.' AND libtaille.libelle <> '' AND
                        article.no_magasin = {Configuration.NoMagasinRef} AND article.pva > 0 AND collection.quarantaine = 0 AND saison.quarantaine = 0 AND 
                        classification.quarantaine = 0 AND
                        niveau1.quarantaine = 0 AND niveau2.quarantaine = 0 AND niveau3.quarantaine = 0 AND niveau4.quarantaine = 0 AND
                        categorie1.quarantaine = 0 AND categorie2.quarantaine = 0 AND categorie3.quarantaine = 0 AND categorie4.quarantaine = 0                        
                    ";
            if (sqlWhere != null)
                sql += " AND (" + sqlWhere + ")";

            return sql;
        }

        /// <summary>
        /// Resets the watermarks of the chosen groups so that their next preparation selects every
        /// row, then saves them. Warehouses belong to both the stock and the catalog groups. Sync
        /// calls this when the shop asks for a full resync or when resyncAll is set.
        /// </summary>
        public void ResyncAll(ContexteMetier ctx, bool resyncCatalog = true, bool resyncStock = true, bool resyncClient = true)
        {
            LoadSyncInfos(ctx);

            if (resyncStock)
            {
                GetSyncInfo("warehouses").Reset();
                GetSyncInfo("stocks").Reset();
                GetSyncInfo("promos").Reset();
            }
            if (resyncCatalog)
            {
                GetSyncInfo("warehouses").Reset();
                GetSyncInfo("marques").Reset();
                GetSyncInfo("saisons").Reset();
                GetSyncInfo("collections").Reset();
                GetSyncInfo("categorie1").Reset();
                GetSyncInfo("categorie2").Reset();
                GetSyncInfo("categorie3").Reset();
                GetSyncInfo("categorie4").Reset();
                GetSyncInfo("classification").Reset();
                GetSyncInfo("produits").Reset();
            }
            if (resyncClient)
            {
                GetSyncInfo("bons").Reset();
                GetSyncInfo("clients").Reset();
                GetSyncInfo("adresses").Reset();
            }

            SaveSyncInfos(ctx);
        }

        /// <summary>
        /// Pulls the customers and orders changed since the "changes" watermark and imports each
        /// one. The reader skips to the changes element and takes its date attribute, or the server
        /// Date header, as the next watermark. It then walks the depth-1 elements, deserialising
        /// and importing customer and order elements and skipping anything else. The watermark
        /// moves only when no import failed, so the same since value is requested again after an
        /// error. It is saved here only if something was imported. Returns the error count.
        /// </summary>
        public int ImportChanges(ContexteMetier ctx)
        {
            if (_PreprodMode)
                return 0;

            int errors = 0;
            var syncInfo = GetSyncInfo("changes");
            using (ctx.Doing("Téléchargement des modifications des clients et commandes depuis le {0}", syncInfo.LM))
            {
                // The watermark text is sent unchanged in the since parameter.
                var response = SendToAPI(ctx, $"api_pullchanges&since={syncInfo.LM}");

                var settings = new XmlReaderSettings();
                settings.IgnoreComments = true;
                settings.IgnoreProcessingInstructions = true;
                settings.IgnoreWhitespace = true;

                int imported = 0;
                string nextLM = null;
                using (var reader = XmlReader.Create(new StringReader(response), settings))
                {
                    // Advances to the changes element. If it never appears, the reader is at the
                    // end and the loop below stops on its first Read.
                    while (reader.Read() && reader.Name != "changes")
                    {
                    }

                    if (reader.Name == "changes")
                    {
                        var changesDate = reader.AttributeCount > 0 ? reader.GetAttribute("date") : null;
                        if (changesDate != null)
                            nextLM = changesDate;
                        else
                            nextLM = StringSQL.FormatSQLDateTime(_ServerTime.Value);
                    }

                    while (true)
                    {
                        // XmlSerializer.Deserialize consumes the whole element and leaves the
                        // reader on the next node, so those branches must not call Read. Only the
                        // default branch advances.
                        if (reader.Depth == 1)
                        {
                            switch (reader.Name)
                            {
                                case "customer":
                                    if (!(new XmlSerializer(typeof(CustomerImport)).Deserialize(reader) as CustomerImport).Import(this, ctx))
                                        errors++;
                                    // imported counts every record, including the ones that
                                    // failed.
                                    imported++;
                                    break;
                                case "order":
                                    if (!(new XmlSerializer(typeof(OrderImport)).Deserialize(reader) as OrderImport).Import(this, ctx))
                                        errors++;
                                    imported++;
                                    break;
                                default:
                                    reader.Read();
                                    break;
                            }
                        }
                        else if (!reader.Read())
                        {
                            break;
                        }
                    }
                }

                // When nothing was imported, LM still moves in memory, and Execute's final
                // SaveSyncInfos persists it.
                if (errors == 0 && nextLM != null)
                    syncInfo.LM = nextLM;

                if (imported > 0 && errors == 0)
                    SaveSyncInfos(ctx);

                return errors;
            }
        }

        /// <summary>
        /// Runs one synchronisation. A resync requested by the shop, acknowledged with resync_ok=1,
        /// or by the caller resets watermarks first. Changes are then pulled and imported, and one
        /// Execute builds and uploads the document for the chosen parts. Import errors are thrown
        /// only after the upload, so catalog and stock still go out.
        /// </summary>
        public void Sync(ContexteMetier ctx, bool resyncAll = false, bool syncCatalog = true, bool syncStock = true, bool syncClient = true, bool importChange = true)
        {
            if (_Informations.resync > 0)
            {
                using (ctx.LogDoing("Demande de synchronisation totale provenant du site"))
                {
                    ResyncAll(ctx);
                    // Acknowledges the resync to the module once the watermarks have been reset
                    // and saved.
                    SendToAPI(ctx, "api_info&resync_ok=1");
                }
            }

            if (resyncAll)
            {
                using (ctx.Doing("Marquage de la synchronisation totale"))
                    ResyncAll(ctx, syncCatalog, syncStock, syncClient);
            }

            int errors = 0;


            // Changes are pulled when importChange or syncStock is set, after reloading the
            // watermarks so that the import starts from the saved values.
            if (!_PreprodMode)
                if (importChange | syncStock)
                {
                    LoadSyncInfos(ctx);
                    errors = ImportChanges(ctx);
                }

            Execute(ctx, "Synchronisation", delegate (ExecuteOnStreamArgs args)
            {
                // The catalog is prepared first: its PrepareStock call fills StockDone, so the
                // stock pass below skips critmods already written.
                if (syncCatalog)
                {
                    PrepareCatalog(args);
                }
                if (syncStock)
                {
                    PrepareStock(args);
                    PreparePromos(args);
                }
                if (syncClient)
                {
                    PrepareClient(args);
                    PrepareBons(args);
                }

            });

            if (errors > 0)
                throw new Exception(LoadPack.StringFormat("Il y a eu {0} erreurs pendant l'importation des clients et des commandes", errors));
        }

        /// <summary>
        /// Writes changed vouchers. published is computed in SQL: a positive amount or percentage,
        /// no owner or an owner with a mail who is out of quarantine, not returned, not in
        /// quarantine and of type 0, 1 or 2. Any other voucher is sent as deleted. Vouchers flagged
        /// pluscher are never sent.
        /// </summary>
        void PrepareBons(ExecuteOnStreamArgs args)
        {
            using (args.ctx.Doing("Préparation des informations des bons"))
            {
                // Tracks bons (b) and their members (m), so a change to the owner also resends
                // that owner's vouchers.
                var sync = new Syncer(args.ctx, GetSyncInfo("bons"), "b", "m");
                var xmlOutput = args.xmlOutput;

                args.ctx.SQLReader($@"SELECT 
                                                    COALESCE(m.mail, '') AS mail,
                                                    c.code,
                                                    b.date_emis,
                                                    b.date_validite,
                                                    b.montant,
                                                    b.pourcentage,
                                                    b.libelle,
                                                    b.type_bon, 
                                                    COALESCE(b.seuil, 0) AS minimum_amount,
                                                    mo.nom AS monnaie_nom,
                                                    mo.symbole AS monnaie_symbole,
                                                    mo.code_int AS monnaie_code,
                                                        (   
                                                            (b.montant > 0 OR (b.pourcentage IS NOT NULL AND b.pourcentage > 0)) AND
                                                            (b.no_membre IS NULL OR (b.no_membre IS NOT NULL AND m.mail <> '' AND m.mail IS NOT NULL AND m.quarantaine = 0)) AND                                                             
                                                            b.n_retour = 0 AND 
                                                            b.date_retour IS NULL AND 
                                                            b.quarantaine = 0 AND 
                                                            b.type_bon IN ({StringSQL.GenerationIN(new int[] { 2, 1, 0 })})                                                            
                                                        ) AS published
                                                    FROM bon AS b 
                                                        LEFT JOIN membre AS m ON (m.no_membre = b.no_membre)
                                                        LEFT JOIN familleclient AS fc ON (fc.no_familleclient = m.no_familleclient)
                                                        LEFT JOIN monnaies AS mo ON (mo.no_monnaies = b.no_monnaies)
                                                        LEFT JOIN code AS c ON (c.no_code = b.no_code)                                    
                                                    WHERE ({sync.GetSQLWhere()}) AND (b.pluscher IS NULL OR b.pluscher = FALSE)", result =>
                {
                    var row = result.DataReader;

                    xmlOutput.WriteStartElement("voucher");

                    // ref is the trimmed voucher code, and for is the owner's mail, empty through
                    // COALESCE when there is no owner.
                    xmlOutput.WriteAttributeString("ref", row.GetString("code").Trim());
                    xmlOutput.WriteAttributeString("for", row.GetString("mail"));

                    if (row.GetBoolean("published"))
                    {
                        xmlOutput.WriteElementString("name", row.GetString("libelle"));
                        xmlOutput.WriteElementString("type", row.GetString("type_bon"));
                        xmlOutput.WriteElementString("emit_date", StringSQL.FormatSQLDate(row.GetDateTime("date_emis")));
                        var valid = StringSQL.FormatSQLDate(row.GetDateTime("date_validite"));
                        // The formatted validity date is compared as text with "1980" and written
                        // only when greater.
                        if (valid.CompareTo("1980") > 0)
                            xmlOutput.WriteElementString("valid_until", valid);
                        xmlOutput.WriteElementString("minimum_amount", row.GetDecimal("minimum_amount") + "");

                        // Percentages are stored as fractions, so 0.15 becomes "15.00". Without a
                        // percentage, the amount and its currency code, symbol and name are
                        // written instead.
                        var per = row.GetString("pourcentage");
                        if (per != null && per != "" && per != "0")
                        {
                            xmlOutput.WriteElementString("percentage", string.Format(CultureInfo.InvariantCulture, "{0:F2}", Convert.ToDecimal(per) * 100));
                        }
                        else
                        {
                            xmlOutput.WriteElementString("amount", string.Format(CultureInfo.InvariantCulture, "{0:F2}", row.GetDecimal("montant")));
                            xmlOutput.WriteStartElement("currency");
                            xmlOutput.WriteAttributeString("code", row.GetString("monnaie_code").Trim());
                            xmlOutput.WriteAttributeString("symb", row.GetString("monnaie_symbole").Trim());
                            xmlOutput.WriteValue(row.GetString("monnaie_nom"));
                            xmlOutput.WriteEndElement();
                        }

                    }
                    else
                    {
                        xmlOutput.WriteAttributeString("deleted", "1");
                    }
                    xmlOutput.WriteEndElement();
                });


                sync.Commit();
            }
        }

        /// <summary>
        /// Writes changed members that have a mail, ordered by mail. optin is true when the member
        /// is on diffusion list 32768, the list CustomerImport.Import maintains. The birth day,
        /// month and year columns end with the configured CritAnniv suffix.
        /// </summary>
        void PrepareClient(ExecuteOnStreamArgs args)
        {
            using (args.ctx.Doing("Préparation des informations des clients"))
            {
                // Tracks members (m) and families (fc); date_add comes from the family's creation
                // date.
                var sync = new Syncer(args.ctx, GetSyncInfo("clients"), "m", "fc");
                var xmlOutput = args.xmlOutput;
                int done = 0;

                args.ctx.SQLReader($@"SELECT 
                                    m.mail, m.ident, m.nom, m.prenom, m.tel1, m.tel2, m.sexe, m.memo, fc.date_create, EXISTS(SELECT no_membre FROM clidiffusionlien WHERE no_clidiffusion = 32768 AND no_membre = m.no_membre) AS optin, m.jj{Configuration._SpecificConfig.CritAnniv} AS birthday, m.mm{Configuration._SpecificConfig.CritAnniv} AS birthmonth, m.aa{Configuration._SpecificConfig.CritAnniv} AS birthyear, 
                                    (m.quarantaine = 0 AND fc.quarantaine = 0) AS published
                                FROM membre AS m
                                    LEFT JOIN familleclient AS fc ON (fc.no_familleclient = m.no_familleclient)
                                WHERE
                                    m.quarantaine = 0 AND fc.quarantaine = 0 AND
                                    {sync.GetSQLWhere()} AND mail IS NOT NULL AND mail <> ''
                                ORDER BY mail", result =>
                {
                    var row = result.DataReader;

                    xmlOutput.WriteStartElement("customer");

                    xmlOutput.WriteAttributeString("mail", row.GetString("mail"));


                    if (row.GetBoolean("published"))
                    {
                        if (row.GetString("ident") != "")
                            xmlOutput.WriteElementString("title", row.GetString("ident").ToUpper());
                        xmlOutput.WriteElementString("lastname", row.GetString("nom").ToUpper());
                        xmlOutput.WriteElementString("firstname", FormatString.StylePrenom(row.GetString("prenom")));
                        xmlOutput.WriteElementString("phone", row.GetString("tel1"));
                        xmlOutput.WriteElementString("mobile", row.GetString("tel2"));
                        xmlOutput.WriteElementString("optin", row.GetBoolean("optin") ? "1" : "0");
                        xmlOutput.WriteElementString("memo", row.GetString("memo"));

                        // The birth date is built as offsets from the first day of 1800. A year
                        // outside 1801 to the current year leaves 1800, which fails the check
                        // below, so no birthdate is written. Months and days outside 2..12 and
                        // 2..31 add nothing.
                        var bd = new DateTime(1800, 1, 1);

                        if (row.GetInt32("birthyear") > 1800)
                            if (row.GetInt32("birthyear") <= DateTime.Now.Year)
                                bd = bd.AddYears(row.GetInt32("birthyear") - 1800);

                        if (row.GetInt32("birthmonth") > 1 && row.GetInt32("birthmonth") <= 12)
                            bd = bd.AddMonths(row.GetInt32("birthmonth") - 1);

                        if (row.GetInt32("birthday") > 1 && row.GetInt32("birthday") <= 31)
                            bd = bd.AddDays(row.GetInt32("birthday") - 1);

                        if (bd.Year > 1900)
                            xmlOutput.WriteElementString("birthdate", StringSQL.FormatSQLDate(bd));

                        xmlOutput.WriteElementString("date_add", StringSQL.FormatSQLDate(row.GetDateTime("date_create")));
                    }
                    else
                    {
                        xmlOutput.WriteAttributeString("deleted", "1");
                    }
                    xmlOutput.WriteEndElement();

                    done++;
                });

                if (done > 0)
                    args.ctx.Logs.Info("{0} clients préparés", done);

                sync.Commit();
            }
        }

        /// <summary>
        /// Writes discount plans per product key. Keys come either from the caller (the catalog
        /// run) or from models whose promotion rows changed since the "promos" watermark, and only
        /// the second case commits that watermark. Models are processed 1000 at a time. The first
        /// query creates a plan for every compatible article group, so a product without an active
        /// promotion still gets a plan element. The second adds each active, internet, code-less
        /// promotion of the reference store that ends today or later.
        /// </summary>
        void PreparePromos(ExecuteOnStreamArgs args, IEnumerable<string> modeles = null)
        {
            using (var t = args.ctx.Doing("Préparation des informations de promotions"))
            {
                var xmlOutput = args.xmlOutput;
                Syncer sync = null;
                HashSet<string> list;

                if (modeles == null)
                {
                    list = new HashSet<string>();

                    sync = new Syncer(args.ctx, GetSyncInfo("promos"), "sp", "sm", "se");

                    foreach (var m in args.ctx.SqlList<string>($@"SELECT DISTINCT c.no_modele
                            FROM soldeprix AS sp
                                LEFT JOIN article AS a ON (a.no_article = sp.no_article)
                                LEFT JOIN critmod AS c ON (c.no_critmod = a.no_critmod)
                                LEFT JOIN soldemagasin AS sm ON (sm.no_soldemagasin = sp.no_soldemagasin)
                                LEFT JOIN soldeentete AS se ON (se.no_soldeentete = sm.no_soldeentete)                            
                            WHERE {sync.GetSQLWhere()}"))
                    {
                        list.Add(m);
                    }
                }
                else
                {
                    list = new HashSet<string>(modeles);
                }

                // Same key as the catalog: with model definition levels [1, 3], model 12 with
                // level numbers 5 and 7 gives "12-5-7".
                var asqlfld = "c.no_modele";
                if (Configuration._SpecificConfig._ModeleDefinition != null && Configuration._SpecificConfig._ModeleDefinition.Length > 0)
                {
                    asqlfld = "CONCAT(" + asqlfld + "::VARCHAR";
                    foreach (var nc in Configuration._SpecificConfig._ModeleDefinition)
                    {
                        asqlfld += ", '-', c.no_niveau" + nc + "::VARCHAR";
                    }
                    asqlfld += ")";
                }

                // list is released once queued, and batches are taken from the queue.
                var q = new Queue<string>(list);
                list = null;
                int i = 0;
                int max = q.Count;

                while (q.Count > 0)
                {
                    // max is positive inside this loop, since the queue was not empty when it was
                    // counted.
                    t.SetProgress("{0}/{1} ({2}%)", i, max, i * 100 / max);

                    var curlist = new List<string>();
                    while (curlist.Count < QueueIterationCount && q.Count > 0)
                        curlist.Add(q.Dequeue());

                    if (curlist.Count > 0)
                    {
                        var discounts = new Dictionary<string, InfoPromoProduct>();

                        args.ctx.SQLReader($@"SELECT {asqlfld} AS no,
                                STRING_AGG(CASE WHEN (ic.type = 0) THEN TRIM(ic.code) ELSE NULL END, ',') AS ref,
                                STRING_AGG(CASE WHEN (ic.type = 1) THEN TRIM(ic.code) ELSE NULL END, ',') AS ean13
                            FROM article AS art
                                LEFT JOIN critmod AS c ON (c.no_critmod = art.no_critmod)
                                LEFT JOIN modele AS mo ON (mo.no_modele = c.no_modele)
                                LEFT JOIN critcode AS icc ON (icc.no_critmod = c.no_critmod AND icc.no_libtaille = art.no_libtaille)
								LEFT JOIN code AS ic ON (ic.no_code = icc.no_code)
                            WHERE                                 
                                c.no_modele IN ({StringSQL.GenerationIN(curlist)}) AND art.no_article IN ({GetSQLCompatibleProducts("article.no_article")})
                            GROUP BY {asqlfld}
                            ORDER BY {asqlfld}", row =>
                        {
                            var r = row.DataReader;
                            string no = r.GetString("no");
                            // The query groups by key, so each key yields one plan entry here.
                            discounts[no] = new InfoPromoProduct(args.ctx, this, r);
                        });

                        args.ctx.SQLReader($@"SELECT {asqlfld} AS no,
                                sm.no_soldemagasin, 
                                art.no_critmod,
                                c.no_modele,
                                sp.no_article, 
                                (SELECT STRING_AGG(TRIM(ic.code), ',') FROM critcode AS icc LEFT JOIN code AS ic ON(ic.no_code = icc.no_code) WHERE icc.no_critmod = art.no_critmod AND icc.no_libtaille = art.no_libtaille AND ic.type = 0) AS ref,
                                (SELECT STRING_AGG(TRIM(ic.code), ',') FROM critcode AS icc LEFT JOIN code AS ic ON (ic.no_code = icc.no_code) WHERE icc.no_critmod = art.no_critmod AND icc.no_libtaille = art.no_libtaille AND ic.type = 1) AS ean13,
                                mo.no_groupe_taxe AS mo_taxes,
                                sm.date1, sm.date2, sm.date3, sm.date4, sm.date5, sm.date6, sm.date_fin AS date7, 
                                art.pva, sp.p1, sp.p2, sp.p3, sp.p4, sp.p5, sp.p6, sp.pvs1 AS pvs1, sp.pvs2 AS pvs2, sp.pvs3 AS pvs3, sp.pvs4 AS pvs4, sp.pvs5 AS pvs5, sp.pvs6 AS pvs6,
                                
                                se.promotion, se.ndemarque,
                                se.libelle
                            FROM soldeprix AS sp
                                LEFT JOIN article AS art ON (art.no_article = sp.no_article)
                                LEFT JOIN soldemagasin AS sm ON (sm.no_soldemagasin = sp.no_soldemagasin)
                                LEFT JOIN soldeentete AS se ON (se.no_soldeentete = sm.no_soldeentete)                             
                                LEFT JOIN critmod AS c ON (c.no_critmod = art.no_critmod)
                                LEFT JOIN modele AS mo ON (mo.no_modele = c.no_modele)
                            WHERE 
                                (se.internet AND se.code = '' AND se.quarantaine = 0 AND sm.quarantaine = 0 AND sp.quarantaine = 0) AND 
                                sm.date_fin >= CURRENT_DATE AND
                                c.no_modele IN ({StringSQL.GenerationIN(curlist)}) AND sm.no_magasin = {Configuration.NoMagasinRef} AND sp.no_article IN ({GetSQLCompatibleProducts("article.no_article")})
                            ORDER BY sm.no_soldemagasin, art.no_critmod, sp.no_article", row =>
                        {
                            var r = row.DataReader;
                            string no = r.GetString("no");
                            if (!discounts.ContainsKey(no))
                                discounts.Add(no, new InfoPromoProduct(args.ctx, this, r));

                            // Rows arrive in store-promotion, critmod and article order. Each row
                            // adds its codes and, for every markdown step, its article to that
                            // step's InfoPromo.
                            discounts[no].Add(args.ctx, this, r);
                        });


                        foreach (var d in discounts.Values)
                        {
                            d.Render(xmlOutput);
                        }

                        // i counts processed model keys for the progress text and the final log
                        // line.
                        i += curlist.Count;
                    }
                }

                if (i > 0)
                    args.ctx.Logs.Info("{0} prix promotionnels préparés", i);

                if (sync != null)
                    sync.Commit();
            }
        }

        /// <summary>
        /// Writes the stores listed in NosMagasinStock that changed since the "warehouses"
        /// watermark, keyed by store code, with address and phones.
        /// </summary>
        void PrepareWarehouse(ExecuteOnStreamArgs args)
        {
            using (args.ctx.Doing("Préparation des informations des entrepôts"))
            {
                var sync = new Syncer(args.ctx, GetSyncInfo("warehouses"), "m");
                var xmlOutput = args.xmlOutput;

                args.ctx.SQLReader($@"SELECT m.code_magasin AS m_code, m.nom AS m_nom,
                                m.adresse1 AS address1, m.adresse2 AS address2, m.code_postal AS postcode, m.ville AS city, p.pays AS country, 
                                m.tel1 AS phone, m.tel2 AS phone_mobile
                            FROM magasin AS m                                
                                LEFT JOIN pays AS p ON (p.no_pays = m.no_pays)
                            WHERE
                                {sync.GetSQLWhere()} AND m.no_magasin IN ({StringSQL.GenerationIN(Configuration.NosMagasinStock)}) 
                            ORDER BY m.code_magasin", result =>
                {
                    var row = result.DataReader;

                    xmlOutput.WriteStartElement("warehouse");
                    xmlOutput.WriteAttributeString("code", row.GetString("m_code"));

                    xmlOutput.WriteElementString("name", row.GetString("m_nom"));
                    xmlOutput.WriteElementString("address1", row.GetString("address1"));
                    xmlOutput.WriteElementString("address2", row.GetString("address2"));
                    xmlOutput.WriteElementString("postcode", row.GetString("postcode"));
                    xmlOutput.WriteElementString("city", row.GetString("city"));
                    xmlOutput.WriteElementString("country", row.GetString("country"));
                    xmlOutput.WriteElementString("phone", row.GetString("phone"));
                    xmlOutput.WriteElementString("phone_mobile", row.GetString("phone_mobile"));

                    xmlOutput.WriteEndElement();
                });


                sync.Commit();
            }
        }

        /// <summary>
        /// Stock of one article in one store. When bit 1 of the site flags for the critmod is set,
        /// a fixed 999 is sent instead of the qte column (stock minus qrev).
        /// </summary>
        class InfoStockWarehouse
        {
            public int Code;
            public int Stock;

            public InfoStockWarehouse(IDataReader data)
            {
                Code = data.GetInt32("code_magasin");
                Stock = ((data.GetInt32("flags") & 1) == 1) ? 999 : data.GetInt32("qte");
            }

            public void Render(XmlWriter xmlOutput)
            {
                xmlOutput.WriteStartElement("warehouse");
                xmlOutput.WriteAttributeString("code", "" + Code);
                xmlOutput.WriteValue(Stock);
                xmlOutput.WriteEndElement();
            }
        }

        /// <summary>
        /// Stock for one critmod and size across stores, identified by its references and EANs.
        /// Prices come only from the reference store's row, with PVA made tax-free as in the
        /// catalog.
        /// </summary>
        class InfoStock
        {
            public string NoLibTaille;
            public string NoCritmod;
            public string Reference;
            public string Ean;
            public List<InfoStockWarehouse> Stocks = new List<InfoStockWarehouse>();
            public decimal PA, PVA;

            public InfoStock(IDataReader data)
            {
                NoCritmod = data.GetString("no_critmod");
                NoLibTaille = data.GetString("no_libtaille");
                Reference = data.GetString("ref");
                Ean = data.GetString("ean13");
            }

            public void Add(LinkApi lnkApi, IDataReader data)
            {
                var se = new InfoStockWarehouse(data);

                if (se.Code == lnkApi.Configuration.CodeMagasinRef)
                {
                    PA = data.GetDecimal("pa");
                    PVA = data.GetDecimal("pva") / (1 + lnkApi.GetTauxTVA(data.GetString("mo_taxes")));
                }

                // Every store row is kept, the reference store included.
                Stocks.Add(se);
            }

            public void Render(LinkApi lnkApi, XmlWriter xmlOutput)
            {
                xmlOutput.WriteStartElement("stock");
                xmlOutput.WriteAttributeString("sku", Reference);
                if (Ean != null && Ean != "")
                    xmlOutput.WriteAttributeString("ean", Ean);

                // PrivacyMode gates the purchase price, DontManagePrice suppresses the selling
                // price and NoStockSync suppresses per-store quantities; sku and ean are always
                // written.
                if ((lnkApi.Configuration._SpecificConfig.Options & PrestaShopSyncOptions.PrivacyMode) > 0)
                    if (PA > 0)
                        xmlOutput.WriteElementString("wp", PA.ToString("F5", CultureInfo.InvariantCulture));

                if ((lnkApi.Configuration._SpecificConfig.Options & PrestaShopSyncOptions.DontManagePrice) == 0)
                    if (PVA > 0)
                        xmlOutput.WriteElementString("sp", PVA.ToString("F5", CultureInfo.InvariantCulture));

                if ((lnkApi.Configuration._SpecificConfig.Options & PrestaShopSyncOptions.NoStockSync) == 0)
                    foreach (var w in Stocks)
                    {
                        w.Render(xmlOutput);
                    }
                xmlOutput.WriteEndElement();
            }
        }

        /// <summary>
        /// Discount of one article at markdown step demarque. Rabais is the tax-free amount off:
        /// pva 100, pvs 70 and a 0.20 rate give 25. The stored fraction p is checked against the
        /// prices and recomputed when inconsistent: p 0.25 with pvs 70 gives 75, not 70, so p
        /// becomes 0.30 and is written as 30.
        /// </summary>
        class InfoPromoArticle
        {
            public string Reference;
            public string Ean;
            public decimal Rabais;
            public decimal Pourcentage;

            public InfoPromoArticle(ContexteMetier ctx, LinkApi lnkApi, IDataReader data, int demarque)
            {
                decimal pxv = data.GetDecimal("pva");

                this.Reference = data.GetString("ref");
                this.Ean = data.GetString("ean13");

                this.Rabais = (pxv - data.GetDecimal("pvs" + demarque)) / (1 + lnkApi.GetTauxTVA(data.GetString("mo_taxes")));
                this.Pourcentage = data.GetDecimal("p" + demarque);

                //recalcule en cas de problemes
                if (pxv != 0)
                    if (Math.Round((1 - Pourcentage) * pxv, 2) != Math.Round(data.GetDecimal("pvs" + demarque), 2))
                        Pourcentage = (pxv - data.GetDecimal("pvs" + demarque)) / pxv;

                // The fraction is turned into a percentage only after the consistency check.
                Pourcentage *= 100;
            }

            public void Render(XmlWriter xmlOutput)
            {
                xmlOutput.WriteStartElement("discount");
                xmlOutput.WriteAttributeString("sku", this.Reference);
                if (Ean != null && Ean != "")
                    xmlOutput.WriteAttributeString("ean", this.Ean);

                xmlOutput.WriteAttributeString("amount", Rabais.ToString("F4", CultureInfo.InvariantCulture));
                xmlOutput.WriteAttributeString("perc", Pourcentage.ToString("F4", CultureInfo.InvariantCulture));
                xmlOutput.WriteEndElement();
            }
        }

        /// <summary>
        /// One markdown step of a store promotion. It runs from date_k to one second before
        /// date_(k+1). For the last step, or when the next date is missing or before 2000, it ends
        /// one second before the day after date7 (date_fin). Sales (promotion false) start eight
        /// hours later, and their non-final end is also shifted by eight hours.
        /// </summary>
        class InfoPromo
        {
            public string Libelle;
            public DateTime From;
            public DateTime To;
            public bool Solde;
            public int Demarque;
            public readonly List<InfoPromoArticle> Articles = new List<InfoPromoArticle>();

            public InfoPromo(ContexteMetier ctx, LinkApi lnkApi, IDataReader data, int demarque)
            {
                this.Demarque = demarque;
                this.Libelle = data.GetString("libelle");
                // Solde is the inverse of the promotion flag.
                this.Solde = !data.GetBoolean("promotion");

                this.From = data.GetDateTime("date" + demarque);
                var to = data.GetOptDateTime("date" + (demarque + 1));

                // Step 6 always uses date7, since the query provides only date1 to date6 plus
                // date_fin as date7.
                if (to == null || to.Value.Year < 2000 || demarque == 6)
                {
                    to = data.GetDateTime("date7");
                    this.To = to.Value.AddDays(1).AddSeconds(-1);
                }
                else
                {
                    // The step ends one second before the next one starts, so consecutive steps do
                    // not overlap.
                    this.To = to.Value.AddSeconds(-1);

                    if (Solde)
                        this.To = this.To.AddHours(8);
                }

                if (Solde)
                    this.From = this.From.AddHours(8);
            }

            public void Add(ContexteMetier ctx, LinkApi lnkApi, IDataReader data)
            {
                this.Articles.Add(new InfoPromoArticle(ctx, lnkApi, data, this.Demarque));
            }

            public void Render(XmlWriter xmlOutput)
            {
                xmlOutput.WriteStartElement("discounts");

                // Both bounds are written in the SQL date-time text format.
                xmlOutput.WriteAttributeString("from", StringSQL.FormatSQLDateTime(this.From));

                xmlOutput.WriteAttributeString("to", StringSQL.FormatSQLDateTime(this.To));

                xmlOutput.WriteAttributeString("solde", this.Solde ? "1" : "0");
                xmlOutput.WriteAttributeString("name", this.Libelle);

                foreach (var a in this.Articles)
                    a.Render(xmlOutput);

                xmlOutput.WriteEndElement();
            }
        }

        /// <summary>
        /// All promotions for one product key. References and EANs accumulate from every row
        /// without duplicates. Promotions is keyed "no_soldemagasin/step", so each store promotion
        /// contributes one entry per step 1 to ndemarque, and each row adds its article to every
        /// step.
        /// </summary>
        class InfoPromoProduct
        {
            public readonly Dictionary<string, InfoPromo> Promotions = new Dictionary<string, InfoPromo>();

            public readonly HashSet<string> Ref = new HashSet<string>();
            public readonly HashSet<string> Ean = new HashSet<string>();

            public InfoPromoProduct(ContexteMetier ctx, LinkApi lnkApi, IDataReader data)
            {
                var refs = data.GetString("ref");
                if (refs != null)
                    foreach (var i in refs.Split(','))
                        Ref.Add(i);

                refs = data.GetString("ean13");
                if (refs != null)
                    foreach (var i in refs.Split(','))
                        Ean.Add(i);
            }

            public void Add(ContexteMetier ctx, LinkApi lnkApi, IDataReader data)
            {
                var refs = data.GetString("ref");
                if (refs != null)
                    foreach (var i in refs.Split(','))
                        Ref.Add(i);

                refs = data.GetString("ean13");
                if (refs != null)
                    foreach (var i in refs.Split(','))
                        Ean.Add(i);

                // Steps run from 1 to ndemarque, and each step reads its own date, percentage and
                // price columns.
                for (int i = 1; i <= data.GetInt32("ndemarque"); i++)
                {
                    var no = new StringBuilder().Append(data.GetString("no_soldemagasin")).Append("/").Append(i).ToString();
                    if (!Promotions.ContainsKey(no))
                        Promotions.Add(no, new InfoPromo(ctx, lnkApi, data, i));

                    Promotions[no].Add(ctx, lnkApi, data);
                }
            }

            public void Render(XmlWriter xmlOutput)
            {
                xmlOutput.WriteStartElement("productdiscountplan");
                // skus is always written, even when empty; eans only when some exist.
                xmlOutput.WriteAttributeString("skus", string.Join(",", Ref));
                if (Ean.Count > 0)
                    xmlOutput.WriteAttributeString("eans", string.Join(",", Ean));

                foreach (var p in Promotions.Values)
                {
                    p.Render(xmlOutput);
                }

                xmlOutput.WriteEndElement();
            }
        }


        /// <summary>
        /// Writes the warehouses, then stock for critmods either given by the catalog or taken from
        /// articles changed since the "stocks" watermark, which is committed only in that second
        /// case. Critmods already in StockDone are skipped. Afterwards every critmod of this call
        /// is added to StockDone, so a later pass in the same run skips them.
        /// </summary>
        void PrepareStock(ExecuteOnStreamArgs args, IEnumerable<long> critmods = null)
        {
            // Warehouses are written before any stock so that the shop knows the store codes the
            // stock elements refer to.
            PrepareWarehouse(args);
            using (var t = args.ctx.Doing("Préparation des informations de stock"))
            {
                var xmlOutput = args.xmlOutput;

                Syncer sync = null;
                HashSet<long> list = new HashSet<long>();

                if (critmods == null)
                {
                    sync = new Syncer(args.ctx, GetSyncInfo("stocks"), "article");

                    foreach (var m in args.ctx.SqlList<long>($"SELECT no_critmod FROM article WHERE {sync.GetSQLWhere()}"))
                    {
                        list.Add(m);
                    }
                }
                else
                {
                    foreach (var m in critmods)
                    {
                        list.Add(m);
                    }
                }

                var q = new Queue<long>(list);

                // InfoStock converts prices to tax-free values, so the rates must be loaded before
                // the first batch.
                LoadTauxTVA(args.ctx);

                int i = 0;
                int max = q.Count;

                while (q.Count > 0)
                {
                    t.SetProgress("{0}/{1} ({2}%)", i, max, i * 100 / max);

                    var curlist = new List<long>();
                    while (curlist.Count < QueueIterationCount && q.Count > 0)
                    {
                        var no = q.Dequeue();

                        if (!args.StockDone.Contains(no))
                            curlist.Add(no); //only process if not previously done
                    }

                    if (curlist.Count > 0)
                    {
                        InfoStock currentStock = null;

                        args.ctx.SQLReader($@"SELECT 
                                article.no_critmod, 
                                article.no_libtaille,
                                (SELECT STRING_AGG(TRIM(ic.code), ',') FROM critcode AS icc LEFT JOIN code AS ic ON(ic.no_code = icc.no_code) WHERE icc.no_critmod = article.no_critmod AND icc.no_libtaille = article.no_libtaille AND ic.type = 0) AS ref,
                                (SELECT STRING_AGG(TRIM(ic.code), ',') FROM critcode AS icc LEFT JOIN code AS ic ON(ic.no_code = icc.no_code) WHERE icc.no_critmod = article.no_critmod AND icc.no_libtaille = article.no_libtaille AND ic.type = 1) AS ean13,
                                m.code_magasin, 
                                article.stock - article.qrev AS qte,
                                article.pva, article.pa, mo.no_groupe_taxe AS mo_taxes,
                                sic.flags AS flags
                            FROM article AS article
                                LEFT JOIN magasin AS m ON (m.no_magasin = article.no_magasin)
                                LEFT JOIN libtaille AS lt ON (lt.no_libtaille = article.no_libtaille)
                                LEFT JOIN critmod AS c ON (c.no_critmod = article.no_critmod)
                                LEFT JOIN si_critmod AS sic ON (sic.no_critmod = c.no_critmod AND sic.no_si_site = {Configuration.NoSite})
                                LEFT JOIN modele AS mo ON (mo.no_modele = c.no_modele)
                            WHERE 
                                article.no_magasin IN ({StringSQL.GenerationIN(Configuration.NosMagasinStock)}) AND
                                article.quarantaine = 0 AND m.quarantaine = 0 AND lt.quarantaine = 0 AND lt.libelle <> '.' AND lt.libelle <> '' AND 
                                article.no_critmod IN ({StringSQL.GenerationIN(curlist)})
                            ORDER BY article.no_critmod, article.no_libtaille, article.no_magasin", row =>
                        {
                            var r = row.DataReader;

                            // Rows arrive sorted by critmod, size and store. A change of critmod
                            // or size closes the previous InfoStock and renders it, and the last
                            // one is rendered after the reader finishes.
                            var currentstockcritmod = r.GetString("no_critmod");
                            var currentstociklibel = r.GetString("no_libtaille");

                            if (currentStock == null || currentStock.NoCritmod != currentstockcritmod || currentStock.NoLibTaille != currentstociklibel)
                            {
                                if (currentStock != null)
                                {
                                    currentStock.Render(this, xmlOutput);
                                }

                                currentStock = new InfoStock(r);
                            }

                            currentStock.Add(this, r);
                        });

                        if (currentStock != null)
                        {
                            currentStock.Render(this, xmlOutput);
                        }

                        // i counts processed critmods for the progress text and the log.
                        i += curlist.Count;
                    }
                }

                if (i > 0)
                    args.ctx.Logs.Info("Stocks de {0} déclinaisons préparés", i);

                if (sync != null)
                    sync.Commit();

                foreach (var stockdone in list)
                    args.StockDone.Add(stockdone);
            }
        }


        /// <summary>
        /// Writes brands changed since the "marques" watermark plus those in includeList, the
        /// catalog's published brands. A brand is published when the model of some published
        /// article uses it; otherwise it is sent as deleted. With a null or empty includeList the
        /// IN list is "0", which keeps the SQL valid.
        /// </summary>
        void PrepareManufacturer(ExecuteOnStreamArgs args, HashSet<string> includeList = null)
        {
            using (args.ctx.Doing("Préparation des informations des marques"))
            {
                // Tracks brands (m) and their site data (sim).
                var sync = new Syncer(args.ctx, GetSyncInfo("marques"), "m", "sim");
                var xmlOutput = args.xmlOutput;

                args.ctx.SQLReader($@"SELECT m.no_marque AS m_no_marque, m.nom AS m_nom, sim.libelle AS sim_libelle, sim.description,
                                            (SELECT STRING_AGG(lsp.no_photo::VARCHAR, ',' ORDER BY lsp.index) FROM listesequencephoto AS lsp WHERE lsp.no_sequencephoto = sim.no_sequencephoto) AS photos,
                                            m.no_marque IN ({GetSQLPublishedProducts("modele.no_marque")}) AS published
                            FROM marque AS m 
                                LEFT JOIN si_marque AS sim ON (sim.no_marque = m.no_marque AND sim.no_si_site = {Configuration.NoSite})
                            WHERE
                                {sync.GetSQLWhere()} OR m.no_marque IN ({(includeList != null && includeList.Count > 0 ? StringSQL.GenerationIN(includeList) : "0")})
                            ORDER BY sim.libelle, m.nom", result =>
                {
                    var row = result.DataReader;

                    xmlOutput.WriteStartElement("manufacturer");
                    xmlOutput.WriteAttributeString("ref", row.GetString("m_no_marque"));

                    if (row.GetBoolean("published"))
                    {
                        xmlOutput.WriteElementString("name", row.GetFirstNonEmpty("sim_libelle", "m_nom"));
                        xmlOutput.WriteElementString("description", row.GetString("description"));
                        // Photos are written and queued only when the shop accepts photos.
                        if (_Informations.accept_photos > 0)
                        {
                            xmlOutput.WriteElementString("photos", row.GetString("photos"));
                            args.photosManager.Add(row.GetString("photos"));
                        }
                    }
                    else
                    {
                        xmlOutput.WriteAttributeString("deleted", "1");
                    }

                    xmlOutput.WriteEndElement();
                });

                sync.Commit();
            }
        }




        /// <summary>
        /// Same scheme for seasons: rows changed since the "saisons" watermark or included by the
        /// catalog, published when the critmod of a published article uses the season.
        /// </summary>
        void PrepareSaisons(ExecuteOnStreamArgs args, HashSet<string> includeList = null)
        {
            using (args.ctx.Doing("Préparation des informations des saisons"))
            {
                var sync = new Syncer(args.ctx, GetSyncInfo("saisons"), "t");
                var xmlOutput = args.xmlOutput;

                args.ctx.SQLReader($@"SELECT t.no_saison, t.libelle, t.no_saison IN ({GetSQLPublishedProducts("critmod.no_saison")}) AS published FROM saison AS t WHERE {sync.GetSQLWhere()} OR t.no_saison IN ({(includeList != null && includeList.Count > 0 ? StringSQL.GenerationIN(includeList) : "0")})", result =>
                {
                    var row = result.DataReader;

                    xmlOutput.WriteStartElement("category");
                    xmlOutput.WriteAttributeString("type", "season");
                    xmlOutput.WriteAttributeString("ref", row.GetString("no_saison"));

                    if (row.GetBoolean("published"))
                    {
                        xmlOutput.WriteElementString("name", row.GetString("libelle"));
                    }
                    else
                    {
                        xmlOutput.WriteAttributeString("deleted", "1");
                    }

                    xmlOutput.WriteEndElement();
                });

                sync.Commit();
            }
        }

        /// <summary>
        /// Same scheme for collections: rows changed since the "collections" watermark or included,
        /// published when the critmod of a published article uses the collection.
        /// </summary>
        void PrepareCollections(ExecuteOnStreamArgs args, HashSet<string> includeList = null)
        {
            using (args.ctx.Doing("Préparation des informations des collections"))
            {
                var sync = new Syncer(args.ctx, GetSyncInfo("collections"), "t");
                var xmlOutput = args.xmlOutput;

                args.ctx.SQLReader($@"SELECT t.no_collection, t.libelle, t.no_collection IN ({GetSQLPublishedProducts("critmod.no_collection")}) AS published FROM collection AS t WHERE {sync.GetSQLWhere()} OR t.no_collection IN ({(includeList != null && includeList.Count > 0 ? StringSQL.GenerationIN(includeList) : "0")})", result =>
                {
                    var row = result.DataReader;

                    xmlOutput.WriteStartElement("category");
                    xmlOutput.WriteAttributeString("type", "collection");
                    xmlOutput.WriteAttributeString("ref", row.GetString("no_collection"));

                    if (row.GetBoolean("published"))
                    {
                        xmlOutput.WriteElementString("name", row.GetString("libelle"));
                    }
                    else
                    {
                        xmlOutput.WriteAttributeString("deleted", "1");
                    }

                    xmlOutput.WriteEndElement();
                });

                sync.Commit();
            }
        }

        /// <summary>
        /// Loads the whole classification tree for a site once per run. Rows come ordered by
        /// t_niveau, so a parent is normally created before its children and can be linked; a
        /// parent not yet loaded leaves the node without a parent. Nodes are shared, so
        /// SetPublished marks persist for the whole run.
        /// </summary>
        class ClassificationManager
        {
            private Dictionary<string, InfoCategory> _Data = new Dictionary<string, InfoCategory>();

            public ClassificationManager(ContexteMetier ctx, long noSiSite)
            {
                // The site label is preferred, and the parent is looked up among the nodes already
                // created.
                ctx.SQLReader($@"SELECT cl.no_classification, cl.no_classificationlien, cl.libelle, sicl.libelle AS s_libelle
                                                FROM classification AS cl 
                                                LEFT JOIN si_classification AS sicl ON (sicl.no_classification = cl.no_classification AND sicl.no_si_site = {noSiSite})
                                                ORDER BY t_niveau ASC", r =>
                {
                    var row = r.DataReader;
                    var l = row.GetString("no_classificationlien");
                    _Data[row.GetString("no_classification")] = new InfoCategory("c",
                                                                      row.GetString("no_classification"),
                                                                      row.GetFirstNonEmpty("s_libelle", "libelle"),
                                                                      //bug possible si parent tourne en boucle
                                                                      l != null ? GetInfoCategory(l) : null
                                                                      );
                });
            }

            public InfoCategory GetInfoCategory(string no)
            {
                if (_Data.ContainsKey(no)) return _Data[no]; else return null;
            }
        }

        /// <summary>
        /// Distinct photo ids gathered while writing the document. Add parses a comma list and
        /// skips blank and non-numeric entries. Execute later checks these ids with the shop and
        /// uploads the missing ones.
        /// </summary>
        class PhotosManager
        {
            HashSet<ulong> _Photos = new HashSet<ulong>();

            public int NbPhotos { get => _Photos.Count; }

            public IEnumerable<ulong> Photos { get => _Photos; }

            public void Add(string photos)
            {
                if (photos == null)
                    return;

                foreach (var photo in photos.Split(','))
                {
                    ulong no = 0;
                    if (photo.Trim() != "" && ulong.TryParse(photo.Trim(), out no))
                        _Photos.Add(no);
                }
            }
        }

        /// <summary>
        /// Works in two passes. The first selects classifications changed since the
        /// "classification" watermark or included by the catalog, marks the published ones and
        /// their ancestors through SetPublished, and adds every ancestor to includeList. The second
        /// writes each included node in level order: published ones with parent number, name,
        /// description and photos, the others as deleted.
        /// </summary>
        void PrepareClassification(ExecuteOnStreamArgs args, HashSet<string> includeList = null)
        {
            using (args.ctx.Doing("Préparation des informations des classifications de produits"))
            {
                var sync = new Syncer(args.ctx, GetSyncInfo("classification"), "cl", "sicl");
                var xmlOutput = args.xmlOutput;

                // A null includeList becomes an empty set because the first pass adds to it.
                if (includeList == null) includeList = new HashSet<string>();
                // The tree is shared with PrepareCatalog, which may already have built it.
                if (args.classificationManager == null)
                    args.classificationManager = new ClassificationManager(args.ctx, Configuration.NoSite);

                // Unlike the other writers, this joins includeList as raw text, so its entries
                // must be plain numbers. The set grows while this reader runs, which affects only
                // the second query.
                args.ctx.SQLReader($@"SELECT cl.no_classification, cl.no_classification IN ({GetSQLPublishedProducts("modele.no_classification")}) AS published 
                            FROM classification AS cl 
                                LEFT JOIN si_classification AS sicl ON (sicl.no_classification = cl.no_classification AND sicl.no_si_site = {Configuration.NoSite})
                            WHERE {sync.GetSQLWhere()} OR cl.no_classification IN ({(includeList.Count > 0 ? string.Join(", ", includeList) : "0")})", result =>
                {
                    string no = result.DataReader.GetString("no_classification");
                    includeList.Add(no);

                    var cat = args.classificationManager.GetInfoCategory(no);

                    if (cat != null && result.DataReader.GetBoolean("published"))
                        cat.SetPublished();

                    // Walks up to the root, so that parents are written even when unchanged.
                    while (cat != null)
                    {
                        includeList.Add(cat.No);
                        cat = cat.Parent;
                    }
                });

                // Nothing is written when no classification changed and none was included.
                if (includeList.Count > 0)
                    args.ctx.SQLReader($@"SELECT cl.no_classification AS cl_no_classification, cl.libelle AS cl_libelle, sicl.libelle AS sicl_libelle, cl.no_classificationlien AS no_lien,                                            
                                            sicl.description,
                                            (SELECT STRING_AGG(lsp.no_photo::VARCHAR, ',' ORDER BY lsp.index) FROM listesequencephoto AS lsp WHERE lsp.no_sequencephoto = sicl.no_sequencephoto) AS photos
                            FROM classification AS cl
                                LEFT JOIN si_classification AS sicl ON (sicl.no_classification = cl.no_classification AND sicl.no_si_site = {Configuration.NoSite})
                            WHERE
                                cl.no_classification IN ({StringSQL.GenerationIN(includeList)})
                            ORDER BY cl.t_niveau, sicl.libelle, cl.libelle", result =>
                    {
                        var row = result.DataReader;
                        string no = row.GetString("cl_no_classification");

                        xmlOutput.WriteStartElement("category");
                        xmlOutput.WriteAttributeString("type", "c");
                        xmlOutput.WriteAttributeString("ref", no);

                        var cat = args.classificationManager.GetInfoCategory(no);

                        if (cat != null && cat.Published)
                        {
                            xmlOutput.WriteElementString("parent", row.GetString("no_lien"));
                            xmlOutput.WriteElementString("name", row.GetFirstNonEmpty("sicl_libelle", "cl_libelle"));
                            xmlOutput.WriteElementString("description", row.GetString("description"));
                            if (_Informations.accept_photos > 0)
                            {
                                xmlOutput.WriteElementString("photos", row.GetString("photos"));
                                args.photosManager.Add(row.GetString("photos"));
                            }
                        }
                        else
                        {
                            xmlOutput.WriteAttributeString("deleted", "1");
                        }

                        xmlOutput.WriteEndElement();
                    });
                sync.Commit();
            }
        }

        /// <summary>
        /// Shared writer for categorie1 to categorie4. The table, site-table and watermark names
        /// are built from noCategory, so 2 gives categorie2, si_categorie2 and type "c2". Rows
        /// without any label are skipped entirely, even when they would be deleted.
        /// </summary>
        void PrepareCategorie(ExecuteOnStreamArgs args, int noCategory, HashSet<string> includeList = null)
        {
            using (args.ctx.Doing("Préparation des informations des catégories {0}", noCategory))
            {
                var aCat = "categorie" + noCategory;
                var sync = new Syncer(args.ctx, GetSyncInfo(aCat), "c", "sic");
                var xmlOutput = args.xmlOutput;

                args.ctx.SQLReader($@"SELECT c.no_{aCat} AS c_no, c.libelle AS c_libelle, sic.libelle AS sic_libelle, sic.description AS sic_description, sic.summary AS sic_summary, 
                                            (SELECT STRING_AGG(lsp.no_photo::VARCHAR, ',' ORDER BY lsp.index) FROM listesequencephoto AS lsp WHERE lsp.no_sequencephoto = sic.no_sequencephoto) AS photos,
                                            c.no_{aCat} IN ({GetSQLPublishedProducts("modele.no_" + aCat)}) AS published
                            FROM {aCat} AS c
                                LEFT JOIN si_{aCat} AS sic ON (sic.no_{aCat} = c.no_{aCat} AND sic.no_si_site = {Configuration.NoSite})
                            WHERE
                                {sync.GetSQLWhere()} OR c.no_{aCat} IN ({(includeList != null && includeList.Count > 0 ? StringSQL.GenerationIN(includeList) : "0")})
                            ", result =>
                {
                    var row = result.DataReader;
                    var lib = row.GetFirstNonEmpty("sic_libelle", "c_libelle");
                    if (lib != "" && lib != null)
                    {
                        xmlOutput.WriteStartElement("category");
                        xmlOutput.WriteAttributeString("type", "c" + noCategory);
                        xmlOutput.WriteAttributeString("ref", row.GetString("c_no"));

                        if (row.GetBoolean("published"))
                        {
                            xmlOutput.WriteElementString("name", lib);
                            xmlOutput.WriteElementString("meta", row.GetString("sic_summary"));
                            xmlOutput.WriteElementString("description", row.GetString("sic_description"));
                            if (_Informations.accept_photos > 0)
                            {
                                xmlOutput.WriteElementString("photos", row.GetString("photos"));
                                args.photosManager.Add(row.GetString("photos"));
                            }
                        }
                        else
                        {
                            xmlOutput.WriteAttributeString("deleted", "1");
                        }

                        xmlOutput.WriteEndElement();
                    }
                });

                sync.Commit();
            }
        }

        /// <summary>
        /// State shared by all Prepare* calls of one Execute: the context, the XML writer, the
        /// photos to upload, the classification tree (created on first need) and the critmods whose
        /// stock is already written.
        /// </summary>
        class ExecuteOnStreamArgs
        {
            public ContexteMetier ctx;
            public XmlWriter xmlOutput;
            public PhotosManager photosManager;
            public ClassificationManager classificationManager;

            //cache pour avoir une efficacité optimale quand on gère un catalogue partiellement modifié
            //(on en éspère pas la revue de toutes les déclinaisons pour chaque article)
            public HashSet<long> StockDone = new HashSet<long>();
        }

        delegate void ExecuteOnStreamDelegate(ExecuteOnStreamArgs args);


        /// <summary>
        /// Reply of api_info. accept_photos starts at 1 and gates every photo element and upload;
        /// resync &gt; 0 makes Sync run a full resync.
        /// </summary>
        public class LinkApiInformation
        {
            public int accept_photos = 1;
            public int resync;

            public TaxesInformations[] Taxes;

            public class TaxesInformations
            {
                public string id_tax_rules_group;
                public string name;
            }
        }

        /// <summary>
        /// Reply of api_version. api_version parses version on first access and caches it, and Init
        /// requires it to be non-null.
        /// </summary>
        public class LinkApiVersion
        {
            public bool api_enabled;
            public bool support_zip;
            public string version;
            public int max_upload;

            Version _api_version;
            public Version api_version
            {
                get
                {
                    if (_api_version == null && version != null)
                        _api_version = new Version(version);

                    return _api_version;
                }
            }
        }

        public class LinkApiError
        {
            public int error;
            public string msg;
        }

        public class LinkApiPhotosResponse
        {
            public UInt64 id_polaris;
            public string etag;
        }

        /// <summary>
        /// Reply of api_enqueueJob. id identifies a partial upload in SendPartsToApi, and Execute
        /// parses the final reply into this type only to check its shape.
        /// </summary>
        public class LinkAPIEnqueueResult
        {
            public string id;
            public int len;
        }

        /// <summary>
        /// Builds the whole import document and uploads it. Watermarks are reloaded, and the
        /// callback writes inside an &lt;import&gt; root carrying licence, version and level and
        /// category labels, gzipped when the module supports it, into a temp stream (a kept file in
        /// debug mode). The photos queued during preparation are then reconciled with the shop. The
        /// document is enqueued if the callback wrote anything; otherwise api_run is called.
        /// Watermarks advanced by the Syncers are saved only at the end, so a failure before that
        /// leaves them unchanged.
        /// </summary>
        void Execute(ContexteMetier ctx, string infoStr, ExecuteOnStreamDelegate callback)
        {
            using (ctx.Doing(infoStr))
            {
                // Compression follows the module's support_zip, and so does the upload content
                // type chosen below.
                var compressRequest = _PolarisLinkVersion.support_zip;
                var streamSent = false;
                // Reloading drops any unsaved watermark and starts from the stored values.
                LoadSyncInfos(ctx);

                Stream gzipStream;
                //pour gérer les compressions GZIP car prestashop lit directement php://input et ne prends donc pas en compte les entêtes HTTP !
                if (ctx.Logs.DebugMode)
                {
                    var fileName = ctx.GetTempFilename();
                    ctx.Logs.Debug("Fichier transmis à Prestashop : {0}", fileName);
                    // Debug mode keeps the payload in a temp file whose name is logged.
                    gzipStream = File.Open(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                }
                else
                {
                    // The document is written in full before the upload, so its length is known
                    // for the PUT and for the part split in SendPartsToApi.
                    gzipStream = TmpStream.CreateWith(_LinkApiMaxUploadSize); //permet de lire tout le fichier pour calculer le CONTENT-LENGTH lors du "PUT"
                }

                using (gzipStream)
                {
                    var args = new ExecuteOnStreamArgs();
                    args.ctx = ctx;
                    args.photosManager = new PhotosManager();

                    using (ctx.Doing("Préparation"))
                    {
                        var settings = new XmlWriterSettings();
                        // UTF-8 without BOM and tab indentation.
                        settings.Encoding = new UTF8Encoding(false);
                        settings.IndentChars = "\t";
                        settings.Indent = true;
                        settings.CloseOutput = true;
                        Stream outputStream;
                        // gzipStream is flushed and uploaded after this block. The writer chain,
                        // which the XmlWriter closes on dispose (CloseOutput), therefore reaches
                        // it only through a wrapper.
                        if (!compressRequest)
                            outputStream = new NonClosingStream(gzipStream);
                        else
                            outputStream = new GZipStream(new NonClosingStream(gzipStream), CompressionMode.Compress);

                        using (var writer = new StatsStream(outputStream))
                        {
                            using (var xmlOutput = XmlWriter.Create(writer, settings))
                            {
                                args.xmlOutput = xmlOutput;
                                xmlOutput.WriteStartDocument();
                                xmlOutput.WriteStartElement("import");
                                xmlOutput.WriteAttributeString("pl_licence", ctx.IOLicence.LicenceID);
                                xmlOutput.WriteAttributeString("pl_version", LoadPack.ProductVersion.ToString());
                                xmlOutput.WriteAttributeString("pl_niveau1", ctx.UserParams.LocalComportement.Niveau1);
                                xmlOutput.WriteAttributeString("pl_niveau2", ctx.UserParams.LocalComportement.Niveau2);
                                xmlOutput.WriteAttributeString("pl_niveau3", ctx.UserParams.LocalComportement.Niveau3);
                                xmlOutput.WriteAttributeString("pl_niveau4", ctx.UserParams.LocalComportement.Niveau4);
                                xmlOutput.WriteAttributeString("pl_category1", ctx.UserParams.LocalComportement.Categorie1);
                                xmlOutput.WriteAttributeString("pl_category2", ctx.UserParams.LocalComportement.Categorie2);
                                xmlOutput.WriteAttributeString("pl_category3", ctx.UserParams.LocalComportement.Categorie3);
                                xmlOutput.WriteAttributeString("pl_category4", ctx.UserParams.LocalComportement.Categorie4);
                                xmlOutput.WriteAttributeString("codemag_ref", Configuration.CodeMagasinRef + "");
                                xmlOutput.Flush();
                                // soff records the bytes written once the root header is flushed.
                                // streamSent compares against it, so a run that found no changes
                                // sends nothing and calls api_run instead.
                                var soff = writer.Written;

                                callback.Invoke(args);

                                xmlOutput.Flush();
                                streamSent = writer.Written > soff;

                                // The root is closed after the measurement, so only the callback's
                                // output counts.
                                xmlOutput.WriteEndElement();
                            }
                        }

                        // Flushes the temp stream so its content is complete before the photos
                        // step and the upload.
                        gzipStream.Flush();
                    }

                    // Photos are checked in batches of 1000. Local etags (md5 and size) are read,
                    // the id list is sent to api_photoInfo, and photos whose etag the shop already
                    // holds are counted and dropped. The rest are read at reduced size and stored
                    // one by one; a failing photo is logged and skipped.
                    if (args.photosManager.NbPhotos > 0)
                    {
                        using (ctx.Doing("Photos"))
                        {
                            var todoList = new Queue<ulong>(args.photosManager.Photos);

                            var countPhotos = 0;
                            var maxPhotos = args.photosManager.NbPhotos;

                            while (todoList.Count > 0)
                            {
                                List<ulong> curList = new List<ulong>();
                                while (curList.Count < QueueIterationCount && todoList.Count > 0)
                                {
                                    curList.Add(todoList.Dequeue());
                                }

                                if (curList.Count > 0)
                                {
                                    // Map of photo id to local etag. Entries still present after
                                    // the check are the ones to upload.
                                    Dictionary<ulong, string> eTags = new Dictionary<ulong, string>();

                                    using (ctx.Doing("Recherche des photos manquantes"))
                                    {
                                        //plus accès à certaines photos demandées (supprimées) mais le blocage est fait coté distant
                                        ctx.SQLReader($@"SELECT no_photo, CONCAT(md5, '-', size::varchar) FROM photo WHERE no_photo IN ({StringSQL.GenerationIN(curList)})", row =>
                                        {
                                            var nophoto = row.DataReader.GetString(0);
                                            eTags.Add(Convert.ToUInt64(nophoto), row.DataReader.GetString(1));
                                        });

                                        using (var ms2 = new MemoryStream())
                                        {
                                            // The id list is gzipped only when compression is on
                                            // and there are more than 100 ids; smaller lists go as
                                            // plain text.
                                            var gz = compressRequest && curList.Count > 100   //b64 estimation of request size
                                                ? new GZipStream(new NonClosingStream(ms2), CompressionMode.Compress) : (Stream)new NonClosingStream(ms2);
                                            using (var sw = new StreamWriter(gz))
                                                sw.Write(string.Join(",", curList));
                                            foreach (var pr in SendToAPI(ctx, "api_photoInfo", ms2, (compressRequest && curList.Count > 100 ? "application/gzip" : "text/plain")).LoadFromJSON<LinkApiPhotosResponse[]>())
                                            {
                                                // Ids with no local photo row never get an etag
                                                // entry, so they are neither counted nor uploaded
                                                // here.
                                                if (eTags.ContainsKey(pr.id_polaris) && eTags[pr.id_polaris] == pr.etag)
                                                {
                                                    countPhotos++;
                                                    eTags.Remove(pr.id_polaris);
                                                }
                                            }
                                        }
                                    }

                                    using (var tp = ctx.Doing("Envoi des photos"))
                                    {
                                        foreach (var photo in eTags)
                                        {
                                            countPhotos++;
                                            // maxPhotos is the total distinct count, so the
                                            // percentage reaches 100 once every photo has been
                                            // either skipped or sent.
                                            tp.SetProgress("{0}/{1} ({2}%)", countPhotos, maxPhotos, maxPhotos > 0 ? (countPhotos * 100 / maxPhotos) : 0);
                                            // A photo without a stream is skipped without error.
                                            var stream = MetierSequencePhoto.GetPhotoStream(ctx, photo.Key, PhotoSize.Reduite);
                                            if (stream != null)
                                            {
                                                try
                                                {
                                                    using (ctx.Doing("Envoi de la photo {0}", photo.Key))
                                                        using (stream)
                                                            SendToAPI(ctx, $"api_storePhoto&id={photo.Key}&etag={photo.Value}", stream);
                                                }
                                                catch (Exception ex)
                                                {
                                                    ctx.Logs.Warning(ex, "Impossible d'envoyer la photo {0}", photo.Key);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    using (ctx.Doing("Envoi des données au serveur"))
                    {
                        if (streamSent)
                        {
                            // Large documents are split by SendPartsToApi. The reply must parse as
                            // an enqueue result, or the whole raw reply is reported.
                            string response = SendPartsToApi(ctx, "api_enqueueJob", gzipStream, _PolarisLinkVersion.support_zip ? "application/gzip" : "application/xml");
                            try
                            {
                                response.LoadFromJSON<LinkAPIEnqueueResult>();
                            }
                            catch
                            {
                                throw new Exception("Le serveur a retourné une erreur non reconnue : " + response);
                            }
                        }
                        else
                        {
                            SendToAPI(ctx, "api_run");
                        }


                        // Persists the watermarks only after the server has accepted the work.
                        SaveSyncInfos(ctx);
                    }
                }
            }
        }


        /// <summary>
        /// Selects the models to resend, writes them and then everything they depend on. Without an
        /// explicit list, models are gathered from every source table changed since the "produits"
        /// watermark and from changed photo sequences. Each batch of 1000 models is read one
        /// article per row and grouped into InfoModele by key. Published rows collect brand,
        /// categories, collections, seasons and classification so those are sent too, and stock and
        /// promotions follow for the same critmods and models. The watermark is committed last.
        /// </summary>
        void PrepareCatalog(ExecuteOnStreamArgs args, IEnumerable<long> products = null)
        {
            // Ids of entities referenced by published rows, passed to the dependent writers as
            // include lists.
            var modeles = new HashSet<string>();
            var manufacturers = new HashSet<string>();
            var classifications = new HashSet<string>();
            var categories1 = new HashSet<string>();
            var categories2 = new HashSet<string>();
            var categories3 = new HashSet<string>();
            var categories4 = new HashSet<string>();
            var collections = new HashSet<string>();
            var saisons = new HashSet<string>();
            HashSet<long> critmodsToDo;

            using (var t = args.ctx.Doing("Préparation des informations des produits"))
            {
                t.SetProgress("calcul travail à faire");

                var xmlOutput = args.xmlOutput;

                Syncer syncerComputedProducts = null;
                var prod = new HashSet<long>();

                if (products == null)
                {
                    syncerComputedProducts = new Syncer(args.ctx, GetSyncInfo("produits"), "mo");
                    // Each call maps changed rows of one table to models. libtaille, article and
                    // collection have no site table, critmod compares its t_lastmaj, article its
                    // insertion time, and "modele" uses the inner query as is.
                    PrepareCatalogAddProductIf(args.ctx, prod, syncerComputedProducts.SyncInfo, "SELECT c.no_modele FROM critcode AS cc LEFT JOIN critmod AS c ON (c.no_critmod = cc.no_critmod) WHERE cc.no_libtaille IN ({0})", "libtaille", false);
                    PrepareCatalogAddProductIf(args.ctx, prod, syncerComputedProducts.SyncInfo, "SELECT c.no_modele FROM critmod AS c WHERE c.no_niveau1 IN ({0})", "niveau1");
                    PrepareCatalogAddProductIf(args.ctx, prod, syncerComputedProducts.SyncInfo, "SELECT c.no_modele FROM critmod AS c WHERE c.no_niveau2 IN ({0})", "niveau2");
                    PrepareCatalogAddProductIf(args.ctx, prod, syncerComputedProducts.SyncInfo, "SELECT c.no_modele FROM critmod AS c WHERE c.no_niveau3 IN ({0})", "niveau3");
                    PrepareCatalogAddProductIf(args.ctx, prod, syncerComputedProducts.SyncInfo, "SELECT c.no_modele FROM critmod AS c WHERE c.no_niveau4 IN ({0})", "niveau4");
                    PrepareCatalogAddProductIf(args.ctx, prod, syncerComputedProducts.SyncInfo, "SELECT c.no_modele FROM critmod AS c WHERE c.no_critmod IN ({0})", "critmod", true, "t_lastmaj", "t_lastmodif");
                    PrepareCatalogAddProductIf(args.ctx, prod, syncerComputedProducts.SyncInfo, "SELECT c.no_modele FROM article AS a LEFT JOIN critmod AS c ON (c.no_critmod = a.no_critmod) WHERE a.no_article IN ({0})", "article", false, "t_dateinsert");
                    PrepareCatalogAddProductIf(args.ctx, prod, syncerComputedProducts.SyncInfo, "SELECT c.no_modele FROM critmod AS c WHERE c.no_collection IN ({0})", "collection", false);
                    PrepareCatalogAddProductIf(args.ctx, prod, syncerComputedProducts.SyncInfo, "{0}", "modele");
                    // Models whose critmod photo sequence, sequence link or photo changed are
                    // resent so that their photo lists are current.
                    foreach (var pd in args.ctx.SqlList<long>($@"SELECT c.no_modele FROM critmod AS c WHERE c.no_sequencephoto IN (
                                                SELECT s.no_sequencephoto
                                                FROM photo AS p
                                                LEFT JOIN listesequencephoto AS lsp ON(lsp.no_photo = p.no_photo) 
                                                LEFT JOIN sequencephoto AS s ON(s.no_sequencephoto = lsp.no_sequencephoto) 
                                                WHERE {"GREATEST(s.t_lastmodif, lsp.t_lastmodif, p.t_lastmodif)::TEXT"} > '{syncerComputedProducts.SyncInfo.LM}'
                                            )"))
                        prod.Add(pd);
                }
                else
                {
                    foreach (var pd in products)
                        prod.Add(pd);
                }

                var curList = new Queue<long>(prod);
                critmodsToDo = new HashSet<long>();
                // Rates and the tree must be ready before the first InfoModele is built.
                LoadTauxTVA(args.ctx);

                if (args.classificationManager == null)
                    args.classificationManager = new ClassificationManager(args.ctx, Configuration.NoSite);

                // prod was only needed to seed the queue.
                prod = null;
                int i = 0;
                int max = curList.Count;

                // Same key construction as in PreparePromos, here on the crit alias.
                string asqlfld = "mo.no_modele";
                if (Configuration._SpecificConfig._ModeleDefinition != null && Configuration._SpecificConfig._ModeleDefinition.Length > 0)
                {
                    asqlfld = "CONCAT(" + asqlfld + "::VARCHAR";
                    foreach (var nc in Configuration._SpecificConfig._ModeleDefinition)
                    {
                        asqlfld += ", '-', crit.no_niveau" + nc + "::VARCHAR";
                    }
                    asqlfld += ")";
                }

                while (curList.Count > 0)
                {
                    t.SetProgress("{0}/{1} ({2}%)", i, max, i * 100 / max);

                    var curlist = new List<long>();
                    while (curlist.Count < QueueIterationCount && curList.Count > 0)
                        curlist.Add(curList.Dequeue());

                    if (curlist.Count > 0)
                    {

                        InfoModele currentModele = null;

                        args.ctx.SQLReader($@"SELECT 
                                            {asqlfld} AS no, 
                                            crit.no_critmod, art.no_article,
                                            (art.no_article IN ({GetSQLPublishedProducts("article.no_article")})) AS published,

                                            (SELECT STRING_AGG(TRIM(ic.code), ',') FROM critcode AS icc LEFT JOIN code AS ic ON(ic.no_code = icc.no_code) WHERE icc.no_critmod = art.no_critmod AND icc.no_libtaille = art.no_libtaille AND ic.type = 0) AS ref,
                                            (SELECT STRING_AGG(TRIM(ic.code), ',') FROM critcode AS icc LEFT JOIN code AS ic ON (ic.no_code = icc.no_code) WHERE icc.no_critmod = art.no_critmod AND icc.no_libtaille = art.no_libtaille AND ic.type = 1) AS ean13,
                                
                                            lt.libelle AS lt_libelle, lt.ordre AS lt_ordre, mo.poids AS mo_poids, mo.volume AS mo_volume, mo.ecotaxeht AS mo_ecotaxeht, simo.description AS simo_description,
                                            grtaille.libelle AS grtaille_libelle,
                                            simo.summary AS simo_summary,
                                            mo.no_groupe_taxe AS mo_taxes, mo.flag AS mo_flag,
                                            mo.no_modele AS mo_no_modele,
                                            mo.zonage AS mo_zonage,
                                            crit.zonage AS crit_zonage,
                                            COALESCE(sicrit.new_until, crit.premiere_date_liv) AS date_publish,
                                            sicrit.date_first_publish AS date_first_publish,
                                            mo.code_modele AS mo_code_modele, simo.libelle AS simo_libelle, mo.libelle AS mo_libelle, 
                                            ma.no_marque AS ma_no_marque, ma.nom AS ma_nom, sima.libelle as sima_libelle,
                                            mo.no_classification AS mo_no_classification,
                                            cat1.no_categorie1 AS cat1_no_categorie1, cat1.libelle AS cat1_libelle, sicat1.libelle AS sicat1_libelle, 
                                            cat2.no_categorie2 AS cat2_no_categorie2, cat2.libelle AS cat2_libelle, sicat2.libelle AS sicat2_libelle, 
                                            cat3.no_categorie3 AS cat3_no_categorie3, cat3.libelle AS cat3_libelle, sicat3.libelle AS sicat3_libelle, 
                                            cat4.no_categorie4 AS cat4_no_categorie4, cat4.libelle AS cat4_libelle, sicat4.libelle AS sicat4_libelle,

                                            niv1.no_niveau1 AS niv1_no_niveau1, niv1.libelle AS niv1_libelle, siniv1.libelle AS siniv1_libelle, siniv1.generic_name AS siniv1_generic_name, siniv1.code_couleur AS siniv1_code_couleur,
                                            niv2.no_niveau2 AS niv2_no_niveau2, niv2.libelle AS niv2_libelle, siniv2.libelle AS siniv2_libelle, siniv2.generic_name AS siniv2_generic_name, siniv2.code_couleur AS siniv2_code_couleur,
                                            niv3.no_niveau3 AS niv3_no_niveau3, niv3.libelle AS niv3_libelle, siniv3.libelle AS siniv3_libelle, siniv3.generic_name AS siniv3_generic_name, siniv3.code_couleur AS siniv3_code_couleur,
                                            niv4.no_niveau4 AS niv4_no_niveau4, niv4.libelle AS niv4_libelle, siniv4.libelle AS siniv4_libelle, siniv4.generic_name AS siniv4_generic_name, siniv4.code_couleur AS siniv4_code_couleur,
                                            col.no_collection AS col_no_collection, col.libelle AS col_libelle,
                                            saison.no_saison AS saison_no_saison, saison.libelle AS saison_libelle,

                                            art.pva AS art_pva, art.pa AS art_paht,
                                            (SELECT STRING_AGG(CONCAT(th.no_theme::TEXT, ';', th.quarantaine::TEXT, ';', REPLACE(th.libelle, ';', ',') , ';', REPLACE(sith.libelle, ';', ','), ';', gt.no_groupetheme::TEXT, ';', gt.quarantaine::TEXT, ';', REPLACE(gt.libelle, ';', ',')), '¤') 
                                                FROM thememodele AS tm 
                                                LEFT JOIN theme As th ON (th.no_theme = tm.no_theme)
                                                LEFT JOIN si_theme As sith ON (sith.no_theme = th.no_theme AND sith.no_si_site = {Configuration.NoSite})
                                                LEFT JOIN groupetheme As gt ON (gt.no_groupetheme = th.no_groupetheme)
                                                WHERE tm.no_modele = mo.no_modele) AS themes,

                                            (SELECT STRING_AGG(lsp.no_photo::VARCHAR, ',' ORDER BY lsp.index) FROM listesequencephoto AS lsp WHERE lsp.no_sequencephoto = crit.no_sequencephoto) AS photos

                                        FROM article AS art
                                            LEFT JOIN libtaille AS lt ON (lt.no_libtaille = art.no_libtaille)
                                            LEFT JOIN grille_taille AS grtaille ON (grtaille.no_grille_taille = lt.no_grille_taille)
                                            LEFT JOIN critmod AS crit ON (crit.no_critmod = art.no_critmod)

                                            LEFT JOIN niveau1 AS niv1 ON (niv1.no_niveau1 = crit.no_niveau1)
                                            LEFT JOIN niveau2 AS niv2 ON (niv2.no_niveau2 = crit.no_niveau2)
                                            LEFT JOIN niveau3 AS niv3 ON (niv3.no_niveau3 = crit.no_niveau3)
                                            LEFT JOIN niveau4 AS niv4 ON (niv4.no_niveau4 = crit.no_niveau4)
                                            LEFT JOIN collection AS col ON (col.no_collection = crit.no_collection)
                                            LEFT JOIN saison ON (saison.no_saison = crit.no_saison)

                                            LEFT JOIN modele AS mo ON (mo.no_modele = crit.no_modele)
                                            LEFT JOIN marque AS ma ON (ma.no_marque = mo.no_marque)
                                            LEFT JOIN categorie1 AS cat1 ON (cat1.no_categorie1 = mo.no_categorie1)
                                            LEFT JOIN categorie2 AS cat2 ON (cat2.no_categorie2 = mo.no_categorie2)
                                            LEFT JOIN categorie3 AS cat3 ON (cat3.no_categorie3 = mo.no_categorie3)
                                            LEFT JOIN categorie4 AS cat4 ON (cat4.no_categorie4 = mo.no_categorie4)                                            

                                            LEFT JOIN si_critmod AS sicrit ON (sicrit.no_critmod = crit.no_critmod AND sicrit.no_si_site = {Configuration.NoSite})
                                            LEFT JOIN si_niveau1 AS siniv1 ON (siniv1.no_niveau1 = crit.no_niveau1 AND siniv1.no_si_site = {Configuration.NoSite})
                                            LEFT JOIN si_niveau2 AS siniv2 ON (siniv2.no_niveau2 = crit.no_niveau2 AND siniv2.no_si_site = {Configuration.NoSite})
                                            LEFT JOIN si_niveau3 AS siniv3 ON (siniv3.no_niveau3 = crit.no_niveau3 AND siniv3.no_si_site = {Configuration.NoSite})
                                            LEFT JOIN si_niveau4 AS siniv4 ON (siniv4.no_niveau4 = crit.no_niveau4 AND siniv4.no_si_site = {Configuration.NoSite})
                                            LEFT JOIN si_modele AS simo ON (simo.no_modele = mo.no_modele AND simo.no_si_site = {Configuration.NoSite})
                                            LEFT JOIN si_marque AS sima ON (sima.no_marque = ma.no_marque AND sima.no_si_site = {Configuration.NoSite})
                                            LEFT JOIN si_categorie1 AS sicat1 ON (sicat1.no_categorie1 = cat1.no_categorie1 AND sicat1.no_si_site = {Configuration.NoSite})
                                            LEFT JOIN si_categorie2 AS sicat2 ON (sicat2.no_categorie2 = cat2.no_categorie2 AND sicat2.no_si_site = {Configuration.NoSite})
                                            LEFT JOIN si_categorie3 AS sicat3 ON (sicat3.no_categorie3 = cat3.no_categorie3 AND sicat3.no_si_site = {Configuration.NoSite})
                                            LEFT JOIN si_categorie4 AS sicat4 ON (sicat4.no_categorie4 = cat4.no_categorie4 AND sicat4.no_si_site = {Configuration.NoSite})
                                        WHERE
                                            mo.no_modele IN ({StringSQL.GenerationIN(curlist)}) AND art.no_magasin = {Configuration.NoMagasinRef}
                                        ORDER BY {asqlfld}, art.no_critmod, lt.ordre", row =>
                        {
                            var r = row.DataReader;
                            // Rows without any reference code are ignored, so articles the shop
                            // could not identify never reach it.
                            if (r.GetString("ref") == null || r.GetString("ref").Trim() == "")
                                return;

                            // Rows come ordered by key, critmod and size order, so a new key
                            // closes and renders the previous product; the last one is rendered
                            // after the reader.
                            if (currentModele == null || currentModele.No != r.GetString("no"))
                            {
                                if (currentModele != null)
                                {
                                    currentModele.Render(xmlOutput);
                                }
                                currentModele = new InfoModele(this, row.DataReader, args.photosManager, args.classificationManager);
                            }

                            currentModele.Add(r);

                            // Every critmod seen, published or not, gets a stock pass.
                            critmodsToDo.Add(r.GetInt64("no_critmod"));

                            if (r.GetBoolean("published"))
                            {
                                modeles.Add(r.GetString("mo_no_modele"));
                                manufacturers.Add(r.GetString("ma_no_marque"));
                                categories1.Add(r.GetString("cat1_no_categorie1"));
                                categories2.Add(r.GetString("cat2_no_categorie2"));
                                categories3.Add(r.GetString("cat3_no_categorie3"));
                                categories4.Add(r.GetString("cat4_no_categorie4"));
                                collections.Add(r.GetString("col_no_collection"));
                                saisons.Add(r.GetString("saison_no_saison"));
                                classifications.Add(r.GetString("mo_no_classification"));

                            }
                        });

                        if (currentModele != null)
                            currentModele.Render(xmlOutput);

                        i += curlist.Count;
                    }
                }

                if (i > 0)
                    args.ctx.Logs.Info("{0} modèles préparés", i);

                // Dependent sections follow the products in the same document and receive the ids
                // collected above as include lists.
                PrepareStock(args, critmodsToDo);
                PreparePromos(args, modeles);
                PrepareManufacturer(args, manufacturers);
                PrepareCategorie(args, 1, categories1);
                PrepareCategorie(args, 2, categories2);
                PrepareCategorie(args, 3, categories3);
                PrepareCategorie(args, 4, categories4);
                PrepareCollections(args, collections);
                PrepareSaisons(args, saisons);
                PrepareClassification(args, classifications);

                if (syncerComputedProducts != null)
                    syncerComputedProducts.Commit();
            }
        }

        /// <summary>
        /// Builds "SELECT e.no_&lt;elt&gt; FROM &lt;elt&gt; AS e [LEFT JOIN si_&lt;elt&gt; AS se
        /// ...] WHERE &lt;modified&gt; &gt; 'LM'", substitutes it for {0} in modeleQuery and adds
        /// every returned model to productsList. With si, GREATEST(e.field, se.si_field)::TEXT is
        /// compared; without it, e.field::TEXT alone. For niveau1 this gives SELECT c.no_modele
        /// FROM critmod AS c WHERE c.no_niveau1 IN (SELECT e.no_niveau1 FROM niveau1 AS e LEFT JOIN
        /// si_niveau1 AS se ... WHERE GREATEST(e.t_lastmodif, se.t_lastmodif)::TEXT &gt; 'LM').
        /// </summary>
        void PrepareCatalogAddProductIf(ContexteMetier ctx, HashSet<long> productsList, SyncInfo syncInfo, string modeleQuery, string elt, bool si = true, string lastmodifField = "t_lastmodif", string si_lastmodifField = "t_lastmodif")
        {
            var sb = new StringBuilder();
            sb.Append("SELECT e.no_");
            sb.Append(elt);
            sb.Append(" FROM ");
            sb.Append(elt);
            sb.Append(" AS e ");
            if (si)
                sb.AppendFormat(" LEFT JOIN si_{0} AS se ON (se.no_{0} = e.no_{0} AND se.no_si_site = {1})", elt, Configuration.NoSite);
            sb.Append(" WHERE ");
            // t_lastmaj is converted from the session time zone to UTC wall time, matching the UTC
            // watermark that Syncer captures, before the text comparison.
            if (lastmodifField == "t_lastmaj")
                lastmodifField = "t_lastmaj at time zone current_setting('TIMEZONE') at time zone 'utc'";
            sb.AppendFormat("{0} > '{1}'", si ? string.Format("GREATEST(e.{0}, se.{1})::TEXT", lastmodifField, si_lastmodifField) : "e." + lastmodifField + "::TEXT", syncInfo.LM);

            foreach (var l in ctx.SqlList<long>(string.Format(modeleQuery, sb.ToString())))
            {
                productsList.Add(l);
            }
        }
    }
}
