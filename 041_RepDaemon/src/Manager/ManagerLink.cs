/*
 * Links this daemon to a remote manager over HTTP on a 300-second tick. The constructor builds one
 * shared HttpClient that carries an API key derived from the licence. It also indexes the
 * non-public methods named Task* so the manager's planned tasks can be dispatched by name. Each
 * run first reports the machine's public IPv4, IPv6 and private addresses, sending them only when
 * they differ from the last report. It then fetches the planned tasks, runs each in a fresh
 * service context and posts back its status. Static helpers push store and parameter values into
 * the metrics collector, and SendMetrics uploads collected metrics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EmbeddedHttpServer.Utils;
using IOLicence;
using Newtonsoft.Json;
using RepGestionBase;
using RepGestionBase.Utilitaire.IMessage;
using RepGestionSQL;
using TemplateObjet.ParamsControl;

namespace RepDaemon.Manager
{
    /// <summary>
    /// Background service; Tick, RunAsync and OnStarted are overrides the base class calls, and the
    /// Manager client built in the constructor is reused by every call below.
    /// </summary>
    public class ManagerLink : global::RepDaemon.Threads.BackgroundService
    {
        /// <summary>
        /// Délai en seconde
        /// </summary>
        override protected int Tick { get => 300; } // 5 minutes

        /// <inheritdoc/>
        public override string ToString() { return "Contrôleur de licence"; }

        /// <summary>
        /// Code produit (ex: polaris) du service
        /// </summary>
        public string ProductCode { get => "polaris"; }

        /// <summary>
        /// Code du service, si défini
        /// </summary>
        public string ServiceCode { get; private set; }

        /// <summary>
        /// UID du service, si défini
        /// </summary>
        public string ServiceEndPointUID { get; private set; }

        /// <summary>
        /// Adresse du manager ; celle qui ne répond qu'en IPv4, pour connaître l'adresse IPv4 du
        /// service.
        /// </summary>
        public static string ManagerURL = "https://extranet.manager.example/manager",
            ManagerIPv4URL = "https://extranet4.manager.example/manager";

        /// <summary>
        /// Client pour établir la liaison
        /// </summary>
        private System.Net.Http.HttpClient HttpClient;

        /// <summary>
        /// Dernière adresse IPv4 signalée
        /// </summary>
        private string _IPv4;

        /// <summary>
        /// Dernière adresse IPv6 signalée
        /// </summary>
        private string _IPv6;

        /// <summary>
        /// Dernière adresse IP privée signalée
        /// </summary>
        private string _PrivateIP;

        /// <summary>
        /// Préfixe des arguments désignant une pièce jointe
        /// </summary>
        private const string ATTACHMENT_PREFIX = "attachment_";

        /// <summary>
        /// Objet pour la ZALVAREN API
        /// </summary>
        public Manager Manager { get; private set; }

        /// <summary>
        /// Liste des tâches automatiques supportées
        /// </summary>
        readonly Dictionary<string, System.Reflection.MethodInfo> _AutomatedTasks = new Dictionary<string, System.Reflection.MethodInfo>();

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="service"></param>
        public ManagerLink(RepDaemon service)
            : base(service, "manager")
        {
            // Any non-public instance method whose name starts with "Task" becomes dispatchable;
            // RunAsync looks up "Task" + the manager's task name, so the task "PolarisMessage"
            // reaches TaskPolarisMessage. Renaming one of these methods changes the task name it
            // answers to.
            foreach (var mi in GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
                if (mi.Name.StartsWith("Task"))
                    _AutomatedTasks[mi.Name] = mi;

            // This single client is shared by the Manager API, the IP lookups and the attachment
            // downloads, so its timeout and default headers apply to all of them.
            HttpClient = new System.Net.Http.HttpClient();
            HttpClient.Timeout = TimeSpan.FromMinutes(5);


            // ServiceCode and ServiceEndPointUID stay null unless both licence and environment
            // exist; the task fetch and the API key both use them.
            if (Service.Licence != null && Service.Environment != null)
            {
                ServiceCode = Service.Licence.LicenceID.ToLower();
                // Example: licence ID "ABC" and NUR 3 give ServiceCode "abc" and
                // ServiceEndPointUID "mg-polaris-abc-nur3".
                ServiceEndPointUID = "mg-polaris-" + ServiceCode + "-nur" + Service.Environment.NUR;
            }
            var passwd = "migrate-passwd-" + Service.Licence.Passphrase + "-nur" + Service.Environment.NUR;
            // Removing first keeps exactly one X-Api-Key value, because Add appends to any header
            // already present.
            HttpClient.DefaultRequestHeaders.Remove("X-Api-Key");
            // Key format is "@sep@" + endpoint UID + "/" + the password built just above.
            HttpClient.DefaultRequestHeaders.Add("X-Api-Key", $"@sep@{ServiceEndPointUID}/{passwd}");
            Manager = new Manager(HttpClient);
            // Every Manager call goes to ManagerURL; only the IPv4 lookup in ReportIP uses
            // ManagerIPv4URL directly.
            Manager.BaseUrl = ManagerURL;
        }

        /// <summary>
        /// Publique les métriques vers le manager
        /// </summary>
        /// <param name="mm"></param>
        /// <param name="metrics"></param>
        /// <param name="ct"></param>
        /// <param name="etag"></param>
        /// <returns></returns>
        public async Task<int> SendMetrics(MetricsManager mm, IEnumerable<MetricData> metrics, string etag, CancellationToken ct)
        {
            // Callers get a TaskCanceledException here, so they can treat a missing client as
            // "send later" rather than as a failure.
            if (Manager == null)
                throw new TaskCanceledException("L'envoi des métriques doit-être différé : le service n'est pas encore initialisé !");

            // Builds one line per metric in the form "code";"value", with inner quotes doubled.
            // Example: code a"b with value 3 becomes "a""b";"3".
            var sb = new StringBuilder();
            foreach (var metric in metrics)
            {
                sb.Append("\"");
                sb.Append(metric.Code.Replace("\"", "\"\""));
                sb.Append("\";");
                sb.Append("\"");
                sb.Append(metric.Value.Replace("\"", "\"\""));
                sb.Append("\"");
                sb.AppendLine();
            }

            // With no metrics nothing is posted and 0 is returned, meaning no wait is imposed.
            if (sb.Length > 0)
            {
                var response = await Manager.EndpointsPostMetricsAsync(etag, null, null, null, sb.ToString(), ct).ConfigureAwait(false);
                // Returns whole seconds until the manager's MinimumNextTimeDate, truncated by the
                // int cast; the value is negative if that date is already past.
                return ((int)(response.MinimumNextTimeDate - DateTime.UtcNow).TotalSeconds);
            }
            else
                return 0;
        }

        /// <summary>
        /// Indique si a une adresse IPv6 est locale (privée)
        /// https://serverfault.com/a/1024285/312265
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static bool IsPrivateIPv6(System.Net.IPAddress address)
        {
            // Any IPv4 address returns false here, so only IPv6 addresses are classified below.
            if (address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6)
                return false;

            if (address.IsIPv6SiteLocal)
                return true;

            // The textual form is used because .NET prints IPv6 groups in lowercase hex with
            // leading zeros dropped, and a scoped address such as "fe80::1%3" still has "fe80" as
            // its first group.
            string ipv6Str = address.ToString();

            // Loopback must be tested before the split, because "::1" would split to the single
            // group "1".
            if (ipv6Str == "::1") return true;

            var splitted = ipv6Str.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

            if (splitted[0] == "fe80") return true;

            if (splitted[0] == "100") return true;

            // Leading zeros are dropped in the text, so the first two characters are the top byte
            // only when the group has four digits. "fd12" matches, whereas "fd" (really 00fd) is
            // skipped.
            if (splitted[0].Length >= 4)
            {
                if (splitted[0].Substring(0, 2) == "fc")
                    return true;

                if (splitted[0].Substring(0, 2) == "fd")
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Signale l'addresse IPv4 du client au manager
        /// </summary>
        /// <returns></returns>
        async Task ReportIP(TemplateObjet.ProgressTraitment tt)
        {
            // Without a Manager client there is nowhere to report to, so the step is skipped
            // silently instead of throwing.
            if (Manager == null)
                return;

            using(tt.Doing("Signalement de l'adresse IP"))
            {
                try
                {
                    // Empty strings, not nulls, mark "not found"; the checks below and the
                    // comparison with the cached _IPv4/_IPv6/_PrivateIP rely on that.
                    var req = new DnsUpdateRequest() { IPv4 = "", IPv6 = "", PrivateIP = "" };

                    var ips = new List<System.Net.NetworkInformation.UnicastIPAddressInformation>();

                    // An enumeration failure only logs a warning; an empty list then sends the
                    // code to the manager lookup below.
                    try
                    {
                        // calculate in a list all network interfaces non-private, non-link IPs, sorted on resolution priority and preferred lifetime
                        foreach (var ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                        {
                            var properties = ni.GetIPProperties();
                            if (properties != null)
                                foreach (var ip in properties.UnicastAddresses)
                                {
                                    // Only public, DNS-eligible IPv6 addresses are kept; IPv4
                                    // comes from the manager lookups further down.
                                    if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 && ip.IsDnsEligible && !IsPrivateIPv6(ip.Address))
                                        ips.Add(ip);
                                }
                        }
                    }
                    catch (Exception ex)
                    {
                        tt.Logs.Warning(ex, "erreur lors de l'interrogation de l'infrastructure réseau de la machine");
                    }

                    // Sorts by preferred lifetime, longest first, so ips[0] is the address the
                    // machine will keep preferring the longest.
                    ips.Sort((a, b) => a.AddressPreferredLifetime == b.AddressPreferredLifetime ? 0 : a.AddressPreferredLifetime < b.AddressPreferredLifetime ? 1 : -1);

                    // When no local public IPv6 exists, the manager is asked which address it
                    // sees. Any failure of that request is swallowed, and an IPv6 answer is
                    // counted in the no_detect_ipv6 metric.
                    if (ips.Count == 0)
                    {
                        try
                        {
                            string extIp = await HttpClient.GetStringAsync(
                                ManagerURL + "/api/Public/MyIpAddress"
                            ).ConfigureAwait(false);

                            if (global::System.Net.IPAddress.TryParse(extIp, out var ipAddress))
                                switch (ipAddress.AddressFamily)
                                {
                                    case System.Net.Sockets.AddressFamily.InterNetwork:
                                        req.IPv4 = ipAddress.ToString();
                                        break;

                                    case System.Net.Sockets.AddressFamily.InterNetworkV6:
                                        req.IPv6 = ipAddress.ToString();
                                        IOLicence.MetricsManager.App.Collect("no_detect_ipv6", 1);
                                        break;
                                }
                        }
                        catch { }
                    }
                    else
                        req.IPv6 = ips[0].Address.ToString();

                    // The IPv4-only endpoint reveals the public IPv4 even on dual-stack hosts.
                    // Unlike the lookup above, its exceptions are not swallowed and end in the
                    // wrapping catch at the end of this method.
                    if (req.IPv4 == "")
                    {
                        string extIp = await HttpClient.GetStringAsync(
                            ManagerIPv4URL + "/api/Public/MyIpAddress"
                        ).ConfigureAwait(false);

                        if (global::System.Net.IPAddress.TryParse(extIp, out var ipAddress))
                            if (ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                req.IPv4 = ipAddress.ToString();
                    }


                    // The subnet loop is outermost and PrivateIP is set only while still empty, so
                    // a 192.168.x.x address wins over 10.x.x.x, which wins over 172.16/12,
                    // whatever the interface order.
                    foreach (var privateIpSubnet in new string[] { "192.168.0.0/16", "10.0.0.0/8", "172.16.0.0/12" })
                    {
                        foreach (var ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                        {
                            // Only interfaces that are up can supply the private address.
                            if (ni.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up)
                                continue; //? pas d'intérêt pour un IP privée d'une interface non active ?

                            var properties = ni.GetIPProperties();
                            if (properties != null)
                                foreach (var ip in properties.UnicastAddresses)
                                {
                                    if (req.PrivateIP == "" && ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && ip.IsDnsEligible && ip.Address.IsInSubnetMask(privateIpSubnet))
                                        req.PrivateIP = ip.Address.ToString();
                                }
                        }
                    }

                    // A private address alone is not enough; at least one public address must have
                    // been found.
                    if (req.IPv4 == "" && req.IPv6 == "")
                        throw new Exception("Impossible d'obtenir l'adresse IP de la machine !?");

                    // The DNS update is sent only when some address changed since the last
                    // successful report, which keeps unchanged ticks quiet.
                    if (_IPv4 != req.IPv4 || _IPv6 != req.IPv6 || _PrivateIP != req.PrivateIP)
                    {
                        await Manager.EndpointsUpdateDnsAsync(null, null, req, tt.CancellationToken).ConfigureAwait(false);
                        // The cache is updated only after the update call returns, so a failed
                        // update is retried on the next tick.
                        _IPv4 = req.IPv4;
                        _IPv6 = req.IPv6;
                        _PrivateIP = req.PrivateIP;
                        MetricsManager.App.Collect("ipv4", _IPv4);
                        MetricsManager.App.Collect("ipv6", _IPv6);
                        MetricsManager.App.Collect("ip_prv", _PrivateIP);
                    }
                }
                catch (Exception ex)
                {
                    // Every failure in this method, including the one thrown just above, is
                    // rethrown wrapped; RunAsync logs it as a warning and continues with the
                    // tasks.
                    throw new Exception("Impossible de signaler l'adresse du service au centre client", ex);
                }
            }
        }

        /// <summary>
        /// Publishes every store, including those in quarantine, as one JSON array of {code,
        /// description} under the metric "magasins".
        /// </summary>
        public static void CollectMagasinsMetrics(RepGestionBase.ContexteReplicateur ctx)
        {
            var magsDescription = new List<object>();
            ctx.SQLReader("SELECT m.code_magasin, m.nom, m.ville, m.quarantaine FROM magasin m", (RepGestionSQL.SQLReaderResult row) =>
            {
                // A null city becomes "", which drops the " / CITY" part from the description.
                var city = (row.DataReader.GetString(2) ?? "");
                magsDescription.Add(new
                {
                    code = row.DataReader.GetString(0),
                    description = row.DataReader.GetString(0) + " - " + TemplateObjet.API.FormatString.UcWords(row.DataReader.GetString(1)) + (city != "" ? " / " + city.ToUpper() : "") + (row.DataReader.GetInt32(3) > 0 ? " (désactivé)" : "")
                });
            });
            // Each row becomes a description like "12 - <name through UcWords> / LYON", with "
            // (désactivé)" appended when quarantaine is above 0.
            IOLicence.MetricsManager.App.Collect("magasins", JsonConvert.SerializeObject(magsDescription));
        }

        /// <summary>
        /// Transmet les info sur les paramètres utilisés
        /// </summary>
        /// <param name="ctx"></param>
        public static void CollectParamsMetrics(ContexteReplicateur ctx, IEnumerable<string> paramCodes = null)
        {
            // A null paramCodes means no filter, so every parameter is sent; otherwise only the
            // listed names are sent.
            HashSet<string> paramsCodeToSend = paramCodes != null ? new HashSet<string>(paramCodes) : null;

            // Maps each parameter name to its variants: the key "" holds the global value and
            // "magasins:<store code>" holds a per-store value. TaskPolarisUpdate uses the same key
            // format.
            var paramsList = new Dictionary<string, Dictionary<string, string>>();

            // First pass: parameters stored per store or per machine, read from the user
            // parameters and turned into text with the converter of the default value's type.
            foreach (TemplateObjet.ParamsControl.Param item in ctx.ParamsSet)
                if ((item.SaveMethod == ParamLocation.RepMagasin || item.SaveMethod == ParamLocation.RepMachine) && (paramsCodeToSend == null || paramsCodeToSend.Contains(item.Name)))
                {
                    var paramType = item.DefaultValue.GetType();
                    var converter = System.ComponentModel.TypeDescriptor.GetConverter(paramType);
                    if (!paramsList.ContainsKey(item.Name))
                        paramsList.Add(item.Name, new Dictionary<string, string>());
                    paramsList[item.Name][""] = converter.ConvertToString(ctx.UserParams.GetValue(item.Name)) ?? "";
                }

            // Second pass: base-table values overwrite the global "" entry for the same key.
            ctx.SQLReader("SELECT params_key, params_value FROM params_base WHERE quarantaine = 0", delegate (SQLReaderResult row)
            {
                var key = row.DataReader.GetString(0);
                if (paramsCodeToSend == null || paramsCodeToSend.Contains(key))
                {
                    if (!paramsList.ContainsKey(key))
                        paramsList.Add(key, new Dictionary<string, string>());
                    paramsList[key][""] = row.DataReader.GetString(1) ?? "";
                }
            });

            // Third pass: per-store values. A key seen for the first time also takes that first
            // store's value as its global "" value, so every entry has a "" variant.
            ctx.SQLReader("SELECT p.params_key, p.params_value, m.code_magasin FROM params_magasin AS p LEFT JOIN magasin AS m USING (no_magasin) WHERE p.quarantaine = 0", delegate (SQLReaderResult row)
            {
                var key = row.DataReader.GetString(0);
                if (paramsCodeToSend == null || paramsCodeToSend.Contains(key))
                {
                    if (!paramsList.ContainsKey(key))
                    {
                        paramsList.Add(key, new Dictionary<string, string>());
                        paramsList[key][""] = row.DataReader.GetString(1) ?? "";
                    }
                    // Example: key X with base value "1" and value "2" for store 12 gives {"":
                    // "1", "magasins:12": "2"}.
                    paramsList[key]["magasins:" + row.DataReader.GetString(2)] = row.DataReader.GetString(1) ?? "";
                }
            });

            // A parameter with only a global value is sent as plain text. Otherwise the full
            // variant map is sent as JSON after a "[variants-details]" marker, for example
            // [variants-details]{"":"1","magasins:12":"2"}.
            foreach (var param in paramsList)
                if (param.Value.Count == 1 && param.Value.ContainsKey(""))
                    MetricsManager.App.Collect(param.Key, param.Value[""]);
                else
                    MetricsManager.App.Collect(param.Key, "[variants-details]" + Newtonsoft.Json.JsonConvert.SerializeObject(param.Value));
        }

        #region TaskExecution
        void TaskPolarisUpdateLicense(ContexteReplicateur ctx, ServiceTaskInfo taskInfo)
        {
            // Like the other tasks, it does nothing unless the context is TLR, and then RunAsync
            // reports it as Finished.
            if (!ctx.IsTLR)
                return;

            // On TLR the task always throws, so RunAsync reports it OnError with this message.
            throw new NotImplementedException("Cette version de Polaris ne supporte pas l'injection de la licence à distance via le manager !");
        }

        void TaskPolarisMessage(ContexteReplicateur ctx, ServiceTaskInfo taskInfo)
        {
            if (!ctx.IsTLR)
                return;

            // Task arguments are a string map; body and subject are required, and from falls back
            // to a fixed sender name.
            if (!taskInfo.Args.ContainsKey("body") || !taskInfo.Args.ContainsKey("subject"))
                throw new Exception("Le message n'a pas de corps ou de sujet");

            var msg = new norroZo.IMail.MetierMsg(taskInfo.Args.ContainsKey("from") ? taskInfo.Args["from"] : "ZALVAREN Informatique", taskInfo.Args["subject"]);
            msg.TargetDirectory = norroZo.IMail.MetierMsg.DirectoryANNOUNCE;
            msg.Append(taskInfo.Args["body"]);

            var attachments = new List<MetierMsgAttachement>();
            foreach (var attachment in taskInfo.Args)
                if (attachment.Key.StartsWith(ATTACHMENT_PREFIX))
                {
                    var mem = new System.IO.MemoryStream();
                    var hs = HttpClient.GetStreamAsync(attachment.Value).ConfigureAwait(false).GetAwaiter().GetResult();
                    using (hs)
                        hs.CopyTo(mem);

                    // The stream is rewound after copying so the attachment is read from its
                    // start.
                    mem.Seek(0, System.IO.SeekOrigin.Begin);
                    attachments.Add(MetierMsgAttachement.CreateFromStream(mem, attachment.Key.Substring(ATTACHMENT_PREFIX.Length)));
                }

            if (attachments.Count > 0)
                msg.AddAttachment(attachments);

            // Recipients are all profiles not in quarantine.
            msg.AddDestinataireNos(ctx.SqlList<string>("SELECT no_profil FROM profil WHERE quarantaine = 0").ToArray());
            msg.Send(ctx);
        }
    
        /// <summary>
        /// Converts the text value sent by the manager and writes it into the given parameter set
        /// only when it differs. It returns whether a change was made, and it does not save.
        /// </summary>
        bool MapAndAffectParam(logger.ULog logs, norroZo.Parametre.MetierParametre metier, TemplateObjet.ParamsControl.Param paramDescriptor, string value, string localization = null)
        {
            System.ComponentModel.TypeConverter converter = null;
            Type paramType = paramDescriptor.DefaultValue.GetType();
            converter = System.ComponentModel.TypeDescriptor.GetConverter(paramType);
            object newValue = paramDescriptor.DefaultValue;
            // A null value means "reset to the default". For booleans only "0" is false, so "1",
            // "true" or "" all give true.
            if (value != null)
            {
                if (paramType == typeof(bool))
                    newValue = value != "0";
                else
                    newValue = converter.ConvertFrom(value);
            }

            // Values are compared in their converted text form, so "01" and "1" for an integer
            // count as the same value and leave the parameter untouched.
            string currentValue = converter.ConvertToString(metier.GetValue(paramDescriptor.Name));
            string modifiedValue = converter.ConvertToString(newValue);
            if (currentValue != modifiedValue)
            {
                logs.Info("Changement demandé du paramètre {0}{1} : {2} → {3} depuis le manager", paramDescriptor.Name, localization != null ? " (" + localization + ")" : "", currentValue, modifiedValue);
                // The new value is only logged and written into the parameter set;
                // TaskPolarisUpdate saves every set afterwards.
                metier.SetValue(paramDescriptor.Name, newValue ?? paramDescriptor.DefaultValue);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Applies the parameter changes sent under the argument "changed" as a JSON list of
        /// ServiceParam. A null taskInfo, as passed by OnStarted, skips that part and only stamps
        /// ParamsLastUpdate and republishes the parameter metrics.
        /// </summary>
        void TaskPolarisUpdate(ContexteReplicateur ctx, ServiceTaskInfo taskInfo)
        {
            if (!ctx.IsTLR)
                return;

            var source = taskInfo?.Args?.ContainsKey("changed") == true ? taskInfo.Args["changed"] : null;
            var varl = source != null ? TemplateObjet.SerializableJSON<ICollection<ServiceParam>>.LoadFromJSON(source) : null;
            if (varl != null && varl.Count > 0)
            {
                var targetParams = new Dictionary<string, norroZo.Parametre.MetierParametre>();
                // Key "" is the parameter set of this service's own store; store variants are
                // added lazily below.
                targetParams[""] = norroZo.Parametre.MetierParametre.LoadFromRepMagasin(ctx, ctx.IOLicence, ctx.ParamsSet, Service.Config.RemoteConfiguration.NoMagasin);

                foreach (var paramPreset in varl)
                {
                    try
                    {
                        var paramDescriptor = ctx.ParamsSet[paramPreset.Code];
                        if (paramDescriptor != null)
                        {
                            // A non-null Variant targets one store, named "magasins:<store code>"
                            // as in CollectParamsMetrics.
                            if (paramPreset.Variant != null)
                            {
                                // Si liste vide (au premier tour), on précharge l'ensemble des paramètres des magasins afin de pourvoir tous les créer
                                if (targetParams.Count <= 1)
                                    foreach (var kvMag in ctx.SqlMap<long, int>("SELECT no_magasin, code_magasin FROM magasin"))
                                        targetParams["magasins:" + kvMag.Value.ToString()] = norroZo.Parametre.MetierParametre.LoadFromRepMagasin(ctx, ctx.IOLicence, ctx.ParamsSet, kvMag.Key.ToString());

                                // When the first variant appears, the parameter set of every store
                                // is loaded once. A variant naming an unknown store is skipped
                                // without error.
                                if (targetParams.ContainsKey(paramPreset.Variant))
                                    MapAndAffectParam(ctx.Logs, targetParams[paramPreset.Variant], paramDescriptor, paramPreset.Value, paramPreset.Variant);
                            }
                            else
                                MapAndAffectParam(ctx.Logs, targetParams[""], paramDescriptor, paramPreset.Value);
                        }
                        else
                            throw new NotSupportedException("Paramètre non supporté par Polaris");
                    }
                    catch (Exception ex)
                    {
                        // A failure on one parameter is logged and the loop moves on, so the other
                        // parameters are still applied.
                        ctx.Logs.Error(ex, "Erreur à la mise en place du paramètre distant {0}", paramPreset.Code);
                    }
                }

                // Every loaded set is saved, whether or not it changed, and the first failure
                // stops the saving and fails the task.
                try
                {
                    foreach (var varresult in targetParams.Values)
                        varresult.Sauvegarde(ctx);
                }
                catch (Exception ex2)
                {
                    throw new Exception("Erreur à la sauvegarde des paramètres !", ex2);
                }
            }

            (ctx.Daemon as RepDaemon).SetInternalValue(ctx, InternalDataTypes.ParamsLastUpdate, DateTime.UtcNow.ToString("s", System.Globalization.CultureInfo.InvariantCulture));
            // Runs after the stamp even when nothing changed, so the manager always receives the
            // current parameter values.
            CollectParamsMetrics(ctx);

        }

        #endregion

        /// <summary>
        /// Each tick: signals the address of the service, then runs the tasks the manager planned
        /// for it (method Task&lt;name&gt;, in a context of the service) and reports how each ended.
        /// </summary>
        protected override async Task RunAsync(TemplateObjet.ProgressTraitment tt)
        {
            try
            {
                // An IP report failure is only a warning, so the tasks are still fetched; during
                // cancellation the exception propagates instead.
                await ReportIP(tt).ConfigureAwait(false);
            }
            catch (Exception ex) when (!tt.CancellationToken.IsCancellationRequested)
            {
                tt.Logs.Warning(ex);
            }

            ICollection<ServiceTaskInfo> tasks;
            using (tt.Doing("Lecture des tâches planifiées par le manager"))
                tasks = await Manager.EndpointsGetTasksAsync(ProductCode, ServiceCode, tt.CancellationToken).ConfigureAwait(false);

            foreach (var task in tasks)
            {
                using (tt.Doing("Tâche {0} du manager", task.Task))
                {
                    var status = ServiceTaskStatus.Finished;
                    string message = null;
                    System.Reflection.MethodInfo method;
                    // A null or unknown task name is reported to the manager as OnError rather
                    // than thrown.
                    if (task.Task == null || !_AutomatedTasks.TryGetValue("Task" + task.Task, out method))
                    {
                        status = ServiceTaskStatus.OnError;
                        message = $"Tâche «{task.Task}» non supportée par ce service";
                    }
                    else
                    {
                        try
                        {
                            // Each task gets its own context, disposed after use. The reflective
                            // call runs on the thread pool because the task methods are
                            // synchronous and may block.
                            using (var ctx = await Service.CreateContextAsync(tt, null).ConfigureAwait(false))
                                await Task.Run(() => method.Invoke(this, new object[] { ctx, task })).ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            // Invoke wraps a thrown exception in TargetInvocationException, so the
                            // inner exception's message is logged and reported instead.
                            var error = ex is System.Reflection.TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                            tt.Logs.Warning(error, "Erreur de la tâche {0} du manager", task.Task);
                            status = ServiceTaskStatus.OnError;
                            message = error.Message;
                        }
                    }
                    // A status is posted for every task, Finished or OnError. If this call or the
                    // task fetch above throws, the rest of the run stops.
                    await Manager.EndpointsSetTaskStatusAsync(task.Id, status, message, tt.CancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <inheritdoc/>
        protected override async Task OnStarted(TemplateObjet.ProgressTraitment tt)
        {
            // Only on TLR: if ParamsLastUpdate was never set, TaskPolarisUpdate runs once with a
            // null taskInfo, which stamps the date and publishes the parameter metrics.
            if (Service.IsTLR)
            {
                try
                {
                    using (var ctx = await Service.CreateContextAsync(tt, null).ConfigureAwait(false))
                    {
                        await Task.Run(() =>
                        {
                            var lastUpdate = Service.GetInternalValue(InternalDataTypes.ParamsLastUpdate, "");
                            if (lastUpdate == "" || lastUpdate == null)
                                TaskPolarisUpdate(ctx, null);
                        }).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    // A failure here is only logged, so base.OnStarted still runs and the service
                    // starts.
                    tt.Logs.Warning(ex, "Erreur au prétirage des paramètres depuis le manager");
                }
            }

            await base.OnStarted(tt);
        }
    }
}
