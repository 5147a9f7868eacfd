/*
 * Serves reflected API methods over HTTP under one path prefix. At construction it scans the
 * loaded assemblies once, registers each attributed public method of each concrete IPHCAPI class
 * under "Class.Method", and installs a single wildcard resource. Each request goes through the
 * same steps in order: look up the name, let UserSessionEnvironmentDrainEvent handlers adjust the
 * caller's rights, evaluate the rights expression, then bind the parameters. Parameters come from
 * injection resolvers, the query, or the request body. The method is then invoked, awaited if it
 * returns a Task, and its result is written as JSON, plain text or XML. API class instances are
 * created lazily, once per type, and shared by all requests. Cleanup callbacks collected during
 * binding always run at the end.
 */
namespace WebServiceCore.API
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Threading.Tasks;
    using System.Xml;
    using System.Xml.Serialization;
    using EmbeddedHttpServer;
    using EmbeddedHttpServer.Core;
    using EmbeddedHttpServer.Exceptions;
    using IOLicence;
    using LoadResources;
    using logger;
    using Newtonsoft.Json;
    using RepGestionBase;
    using TemplateObjet;
    using WebServiceCore.RestApi;

    /// <summary>
    /// Contrôleur des API historiques : les méthodes publiques annotées par <see cref="PHCAPIAttribute"/> des classes
    /// <see cref="IPHCAPI"/> (trouvées dans les assemblies chargés) sont servies sous
    /// /core/api/&lt;Classe&gt;.&lt;Méthode&gt;.
    /// <para>
    /// Les paramètres sont injectés (voir <see cref="APIManager"/>) ou lus par leur nom dans les paramètres de la
    /// requête : texte, nombres, dates, énumérations, tableaux (valeurs répétées ou séparées par des virgules), objets
    /// en XML ou en JSON. Un paramètre objet absent des paramètres est lu dans le corps de la requête.
    /// </para>
    /// <para>
    /// Le résultat est rendu en XML (texte simple pour un nombre ou un texte), ou en JSON avec le paramètre
    /// output=json. Une méthode qui a elle-même configuré la réponse la garde.
    /// </para>
    /// </summary>
    public class LegacyAPIManager : APIManager
    {
        /// <summary>
        /// Chemin des API historiques
        /// </summary>
        public const string API_PATH = "/core/api/";

        /// <summary>
        /// Environnement d'une requête : droits et nature de la session, fixés par les gestionnaires de
        /// <see cref="UserSessionEnvironmentDrainEvent"/> (par défaut, les droits de la <see cref="WebSession"/>)
        /// </summary>
        public class UserSessionEnvironment
        {
            /// <summary>
            /// La réponse en cours (et par elle la requête et sa session)
            /// </summary>
            public HttpResponse HttpResponse { get; private set; }

            /// <summary>
            /// Le traitement de la requête
            /// </summary>
            public ProgressTraitment Traitment { get; private set; }

            /// <summary>
            /// Droits de l'appelant, null si aucun
            /// </summary>
            public Rights Rights { get; private set; }

            /// <summary>
            /// Vrai si l'appelant est un service
            /// </summary>
            public bool IsService { get; private set; }

            /// <summary>
            /// Rights start from the session's rights and are null when the session is missing or
            /// is not a WebSession. Event handlers may then replace them through DefineRights.
            /// </summary>
            internal UserSessionEnvironment(HttpResponse httpResponse, ProgressTraitment traitment)
            {
                HttpResponse = httpResponse;
                Traitment = traitment;
                Rights = (httpResponse.Request.Session as WebSession)?.Rights;
            }

            /// <summary>
            /// Fixe les droits de l'appelant
            /// </summary>
            public void DefineRights(Rights rights)
            {
                Rights = rights;
            }

            /// <summary>
            /// Indique si l'appelant est un service
            /// </summary>
            public void DefineIsService(bool isService)
            {
                IsService = isService;
            }
        }

        /// <summary>
        /// Gestionnaire qui fixe l'environnement d'une requête
        /// </summary>
        public delegate void UserSessionEnvironmentDrainHandler(UserSessionEnvironment env);

        /// <summary>
        /// Appelé avant chaque appel d'API pour fixer les droits et la nature de l'appelant
        /// </summary>
        public event UserSessionEnvironmentDrainHandler UserSessionEnvironmentDrainEvent;

        /// <summary>
        /// One registered entry. ApiType is the class that was found, and it is used to create the
        /// instance even when Method is declared on a base class.
        /// </summary>
        private class LegacyMethod
        {
            public Type ApiType;
            public MethodInfo Method;
            public PHCAPIAttribute Attr;
        }

        private readonly HttpServer _HttpServer;
        private readonly ULog _Logs;
        /// <summary>
        /// Keys are "Class.Method" compared without regard to case, so "Foo.bar" and "foo.Bar"
        /// reach the same entry. Every read and write takes a lock on this dictionary.
        /// </summary>
        private readonly Dictionary<string, LegacyMethod> _Methods = new Dictionary<string, LegacyMethod>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The Lazy wrapper makes creation run once per type. GetOrAdd may build several wrappers
        /// in a race, but only the stored wrapper is returned, and only its Value is read.
        /// </summary>
        private readonly ConcurrentDictionary<Type, Lazy<object>> _Instances = new ConcurrentDictionary<Type, Lazy<object>>();

        /// <summary>
        /// Construire le contrôleur : il trouve les classes d'API et sert /core/api/
        /// </summary>
        /// <param name="httpServer">le serveur HTTP ou HTTPS</param>
        /// <param name="daemon">le dæmon de réplication associé</param>
        public LegacyAPIManager(HttpServer httpServer, ReplicationDaemon daemon) : base(daemon)
        {
            _HttpServer = httpServer;
            _Logs = httpServer.Logs.CreateLogOperation("core-api");

            // These resolvers let an API method declare a parameter of one of these types and
            // receive the current request's object instead of a value read from the query.
            SetInjectionResolver<LegacyAPIManager>((args) => this);
            SetInjectionResolver<HttpServer>((args) => args.HttpServer);
            SetInjectionResolver<HttpResponse>((args) => args.HttpResponse);
            SetInjectionResolver<HttpRequest>((args) => args.HttpResponse.Request);
            SetInjectionResolver<WebSession>((args) => args.HttpResponse.Request.Session as WebSession);

            // Discovery runs only here, so assemblies loaded after construction are never served.
            AutodetectAPI();
            // The "*" suffix sends every path under the prefix to ExecuteAsync, which takes the
            // method name from the rest of the path.
            _HttpServer.AddResource(new HttpResourceFromCallbackAsync(API_PATH + "*", ExecuteAsync));
        }

        /// <summary>
        /// Trouve les classes <see cref="IPHCAPI"/> des assemblies chargés et enregistre leurs méthodes. Une méthode
        /// héritée est servie sous le nom de la classe trouvée et sous celui de la classe qui la déclare.
        /// </summary>
        private void AutodetectAPI()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // When some types of an assembly fail to load, GetTypes throws
                    // ReflectionTypeLoadException, whose Types array holds nulls in their place.
                    // The types that did load are kept.
                    types = e.Types.Where(t => t != null).ToArray();
                }
                catch (Exception e)
                {
                    _Logs.Log(LogLevel.ERR, "Impossible de charger un assembly {0}", e, assembly.GetName().Name);
                    continue;
                }

                foreach (Type type in types)
                {
                    // Only concrete classes that implement IPHCAPI are scanned. Interfaces,
                    // abstract classes and structs are skipped.
                    if (!type.IsClass || type.IsAbstract || !typeof(IPHCAPI).IsAssignableFrom(type))
                    {
                        continue;
                    }
                    // FlattenHierarchy adds the public static methods of base classes. Inherited
                    // public instance methods are returned either way.
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy))
                    {
                        // Passing true also picks up the attribute from the base method of an
                        // override.
                        var attr = method.GetCustomAttribute<PHCAPIAttribute>(true);
                        if (attr == null)
                        {
                            continue;
                        }
                        var legacy = new LegacyMethod { ApiType = type, Method = method, Attr = attr };
                        lock (_Methods)
                        {
                            // une surcharge de même nom n'est pas servie : la première trouvée l'est
                            if (!_Methods.ContainsKey(type.Name + "." + method.Name))
                            {
                                _Methods[type.Name + "." + method.Name] = legacy;
                            }
                            // Example: if Derived inherits Get from Base, the method is registered
                            // as "Derived.Get" and also as "Base.Get", both bound to Derived. If
                            // Base is itself a served class scanned earlier, "Base.Get" keeps
                            // Base's own entry.
                            if (method.DeclaringType != type && !_Methods.ContainsKey(method.DeclaringType.Name + "." + method.Name))
                            {
                                _Methods[method.DeclaringType.Name + "." + method.Name] = legacy;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// L'instance d'une classe d'API, créée une seule fois
        /// </summary>
        private object GetInstance(Type type)
        {
            return _Instances.GetOrAdd(type, t => new Lazy<object>(() =>
            {
                // A handler of OnResolvePlugsInstance may supply the instance. Otherwise a
                // parameterless constructor is called, and Activator throws if the class has none.
                var resolveEvt = new ResolvePlugsInstanceEventArgs(_HttpServer, t);
                OnResolvePlugsInstance(resolveEvt);
                object instance = resolveEvt.InstanceResolved ?? Activator.CreateInstance(t);
                SetInjectionSingleton(instance);
                return instance;
            })).Value;
        }

        /// <summary>
        /// Sert /core/api/&lt;Classe&gt;.&lt;Méthode&gt;
        /// </summary>
        private async Task ExecuteAsync(HttpResponse response)
        {
            HttpRequest request = response.Request;
            // The name is the decoded remainder of the path, without the query. For example,
            // /core/api/Foo.Bar?x=1 gives "Foo.Bar".
            string name = Uri.UnescapeDataString(request.URI.AbsolutePath.Substring(API_PATH.Length));
            // The output format is read before the lookup, so even the 404 reply honours
            // output=json.
            bool json = string.Equals(request.QueryData["output"], "json", StringComparison.OrdinalIgnoreCase);

            LegacyMethod legacy;
            lock (_Methods)
            {
                _Methods.TryGetValue(name, out legacy);
            }
            if (legacy == null)
            {
                WriteError(response, json, HttpStatusCode.NotFound, string.Format("API {0} inconnue", name));
                return;
            }

            ProgressTraitment tt = request.Traitment;
            var cleanUps = new List<ResolvePlugsArgsArgs.CleanUpArgHandler>();
            // The progress scope covers the whole call, including the cleanups run in finally.
            using (tt.Doing("API {0}", name))
            {
                try
                {
                    var env = new UserSessionEnvironment(response, tt);
                    // Every handler runs before the rights check and may change Rights or
                    // IsService. If several handlers set the same value, the last one to run
                    // decides.
                    UserSessionEnvironmentDrainEvent?.Invoke(env);

                    if (!CheckRights(legacy.Attr.AccessRights, request, env))
                    {
                        // When no session exists and the method requires authentication, the
                        // caller gets an authentication challenge instead of a 403.
                        if (request.Session == null && legacy.Attr.RequireAuthentication)
                        {
                            response.ConfigureResponseAuth("Une connexion est requise pour accéder à cette fonction.");
                        }
                        else
                        {
                            WriteError(response, json, HttpStatusCode.Forbidden, "Vous ne disposez pas des autorisations suffisantes pour accéder à cette ressource");
                        }
                        return;
                    }

                    // Parameters are bound before the instance is created, so a bad or missing
                    // parameter fails with 400 without constructing the API class.
                    object[] args = await BindAsync(legacy.Method, response, tt, cleanUps).ConfigureAwait(false);
                    object instance = legacy.Method.IsStatic ? null : GetInstance(legacy.ApiType);

                    Type returnType = legacy.Method.ReturnType;
                    object result = legacy.Method.Invoke(instance, args);
                    // For an async method the task is awaited, and Task<T> yields its Result
                    // through reflection. For example, Task<int> becomes result and type int,
                    // while a plain Task counts as void and writes nothing.
                    if (result is Task task)
                    {
                        await task.ConfigureAwait(false);
                        result = returnType.IsGenericType ? returnType.GetProperty("Result").GetValue(task) : null;
                        returnType = returnType.IsGenericType ? returnType.GetGenericArguments()[0] : typeof(void);
                    }

                    // Void methods, and methods that configured or started the response
                    // themselves, keep their own response.
                    if (returnType != typeof(void) && !response.IsConfigured && !response.HeadersSent)
                    {
                        WriteResult(response, json, result, returnType);
                    }
                }
                catch (Exception ex)
                {
                    // Reflection wraps the method's exception in TargetInvocationException, and
                    // tasks may wrap it in AggregateException. Unwrapping exposes the real status
                    // and message.
                    while ((ex is TargetInvocationException || ex is AggregateException) && ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                    }

                    var httpError = ex as HttpErrorException;
                    // HttpErrorException with APIError set, such as the binding errors raised with
                    // true below, are expected replies and are not logged. Everything else is
                    // logged as a warning.
                    if (httpError == null || !httpError.APIError)
                    {
                        request.Logs.Log(LogLevel.WARN, "Erreur à l'exécution de l'API {0}", ex, name);
                    }
                    // Once headers are sent, the status can no longer change, so the error is only
                    // logged.
                    if (!response.HeadersSent)
                    {
                        WriteError(response, json, httpError?.ErrorCode ?? HttpStatusCode.InternalServerError, ex.Message);
                    }
                }
                finally
                {
                    // Cleanups run whether the call succeeded or failed. Each one is guarded so
                    // that a failing cleanup does not stop the rest, and null entries from
                    // resolvers that set no callback are skipped.
                    foreach (var cleanUp in cleanUps)
                    {
                        try
                        {
                            cleanUp?.Invoke();
                        }
                        catch (Exception ex)
                        {
                            request.Logs.Error(ex, "Erreur à la libération des ressources de l'API {0}", name);
                        }
                    }
                }
            }
        }

        #region Droits

        /// <summary>
        /// Evalue l'expression des droits (voir <see cref="PHCAPIAttribute"/>) pour l'appelant
        /// </summary>
        private static bool CheckRights(string expression, HttpRequest request, UserSessionEnvironment env)
        {
            // An empty or blank expression lets every caller through.
            if (string.IsNullOrWhiteSpace(expression))
            {
                return true;
            }

            var tokens = new List<string>();
            // Parentheses are padded with spaces so they become separate tokens. For example, "(ID
            // OR admin)" splits into "(", "ID", "OR", "admin", ")".
            foreach (string word in expression.Replace("(", " ( ").Replace(")", " ) ").Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                tokens.Add(word);
            }

            int position = 0;
            // The grammar has only terms joined by OR, and there is no AND. Tokens left over mean
            // a malformed expression: "ID admin" stops after "ID" and raises a 500.
            bool result = EvaluateOr(tokens, ref position, request, env);
            if (position != tokens.Count)
            {
                throw new HttpErrorException(HttpStatusCode.InternalServerError, string.Format("Expression de droits incorrecte : {0}", expression));
            }
            return result;
        }

        private static bool EvaluateOr(List<string> tokens, ref int position, HttpRequest request, UserSessionEnvironment env)
        {
            bool result = EvaluateTerm(tokens, ref position, request, env);
            // The non-short-circuit |= always evaluates the next term. This matters because
            // evaluating a term advances position past it; skipping a term would leave its tokens
            // unread and make CheckRights reject the expression.
            while (position < tokens.Count && tokens[position].Equals("OR", StringComparison.OrdinalIgnoreCase))
            {
                position++;
                result |= EvaluateTerm(tokens, ref position, request, env);
            }
            return result;
        }

        private static bool EvaluateTerm(List<string> tokens, ref int position, HttpRequest request, UserSessionEnvironment env)
        {
            // A missing term, as after a trailing OR, evaluates to false instead of throwing.
            if (position >= tokens.Count)
            {
                return false;
            }

            string token = tokens[position++];
            if (token == "(")
            {
                bool result = EvaluateOr(tokens, ref position, request, env);
                // A missing ")" is tolerated. A stray ")" at the top level is left unread and
                // makes CheckRights throw.
                if (position < tokens.Count && tokens[position] == ")")
                {
                    position++;
                }
                return result;
            }

            if (token.Equals("ID", StringComparison.OrdinalIgnoreCase))
            {
                return request.Session != null;
            }
            if (token.Equals("REPSERVICE", StringComparison.OrdinalIgnoreCase))
            {
                return env.IsService;
            }
            if (token.Equals("admin", StringComparison.OrdinalIgnoreCase))
            {
                // Null Rights make the comparison false, so a caller without rights is never
                // admin.
                return env.Rights?.Contains(CSTRights.Admin) == true;
            }
            if (token.StartsWith("droit:", StringComparison.OrdinalIgnoreCase))
            {
                string right = token.Substring("droit:".Length);
                if (right.Equals("NoRightsNeeded", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                // TryParse also accepts numeric text such as "droit:42". IsDefined rejects values
                // that do not name a member, so only named rights can match.
                return Enum.TryParse(right, true, out CSTRights value) && Enum.IsDefined(typeof(CSTRights), value) && env.Rights?.Contains(value) == true;
            }
            if (token.StartsWith("lien:", StringComparison.OrdinalIgnoreCase))
            {
                // Passes only when the name parses as a LinkType and equals the request's link
                // type.
                return Enum.TryParse(token.Substring("lien:".Length), true, out LinkType linkType) && request.LinkType == linkType;
            }
            // Unknown tokens deny access rather than raising an error.
            return false;
        }

        #endregion

        #region Paramètres

        /// <summary>
        /// Valeurs des paramètres de la méthode : injectées, ou lues dans la requête
        /// </summary>
        private async Task<object[]> BindAsync(MethodInfo method, HttpResponse response, ProgressTraitment tt, List<ResolvePlugsArgsArgs.CleanUpArgHandler> cleanUps)
        {
            HttpRequest request = response.Request;
            ParameterInfo[] parameters = method.GetParameters();
            var values = new object[parameters.Length];
            bool bodyUsed = false;

            for (int i = 0; i < parameters.Length; i++)
            {
                ParameterInfo p = parameters[i];
                Type type = p.ParameterType;

                // Async resolvers are tried before sync ones. Primitive types are never injected
                // and are always read from the request. Each resolver's cleanup callback is read
                // after it returns, and it may be null.
                if (!type.IsPrimitive && _ResolvePlugsArgsAsyncCallbacks.TryGetValue(type, out ResolvePlugsArgsAsyncDelegate resolverAsync))
                {
                    var args = new ResolvePlugsArgsArgs(response, tt, p);
                    values[i] = await resolverAsync(args).ConfigureAwait(false);
                    cleanUps.Add(args.CleanUpCallback);
                    continue;
                }
                if (!type.IsPrimitive && _ResolvePlugsArgsCallbacks.TryGetValue(type, out ResolvePlugsArgsDelegate resolver))
                {
                    var args = new ResolvePlugsArgsArgs(response, tt, p);
                    values[i] = resolver(args);
                    cleanUps.Add(args.CleanUpCallback);
                    continue;
                }

                // GetValues returns every repeated value of the name, or null when the name is
                // absent.
                string[] raw = request.QueryData.GetValues(p.Name);
                // Only the first non-simple parameter that is missing from the query reads the
                // body, because the stream can be consumed only once. An empty body counts as
                // missing.
                if (raw == null && !bodyUsed && !IsSimple(type) && request.RequestBodyStream != Stream.Null)
                {
                    bodyUsed = true;
                    // Disposing the StreamReader also disposes the request body stream.
                    using (var reader = new StreamReader(request.RequestBodyStream, Encoding.UTF8))
                    {
                        string body = await reader.ReadToEndAsync().ConfigureAwait(false);
                        raw = body.Length == 0 ? null : new[] { body };
                    }
                }

                if (raw == null)
                {
                    // An optional parameter missing from the request falls back to its declared
                    // default value.
                    if (p.HasDefaultValue)
                    {
                        values[i] = p.DefaultValue;
                        continue;
                    }
                    // The true flag marks this as an API error, which ExecuteAsync replies with
                    // but does not log.
                    throw new HttpErrorException(HttpStatusCode.BadRequest, string.Format("paramètre '{0}' manquant", p.Name), true);
                }

                try
                {
                    values[i] = ConvertValues(raw, type);
                }
                catch (Exception e)
                {
                    // Any conversion failure becomes a 400 that quotes the raw values, the
                    // parameter name, the expected type and the converter's message.
                    throw new HttpErrorException(HttpStatusCode.BadRequest,
                        LoadPack.StringFormat("{0} n'est pas une valeur correcte pour le paramètre {1}, le type attendu est {2}", string.Join(",", raw), p.Name, type.Name) + " (" + e.Message + ")", true);
                }
            }
            return values;
        }

        /// <summary>
        /// Vrai pour les types lus depuis un texte simple (nombres, texte, dates, énumérations...)
        /// </summary>
        private static bool IsSimple(Type type)
        {
            // A Nullable type counts as simple when its underlying type is simple, so int? is
            // treated like int.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(DateTimeOffset) || type == typeof(Guid) || type == typeof(TimeSpan);
        }

        private static object ConvertValues(string[] raw, Type type)
        {
            // An array sent as one JSON or XML text is deserialized as a whole from the first
            // value.
            if (type.IsArray && !IsSimpleArrayText(raw, type))
            {
                return ConvertValue(raw[0], type);
            }
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                // Repeated values are taken as they are, and a single value is split on commas.
                // Example: ids=1&ids=2 gives ["1","2"], and ids=1,,2 gives ["1","2"] because empty
                // entries are dropped. Each item is trimmed before conversion.
                string[] items = raw.Length > 1 ? raw : raw[0].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                Array array = Array.CreateInstance(elementType, items.Length);
                for (int i = 0; i < items.Length; i++)
                {
                    array.SetValue(ConvertValue(items[i].Trim(), elementType), i);
                }
                return array;
            }
            return ConvertValue(raw[0], type);
        }

        /// <summary>
        /// Vrai si un tableau est donné par des valeurs répétées ou séparées par des virgules (et non en JSON ou en XML)
        /// </summary>
        private static bool IsSimpleArrayText(string[] raw, Type arrayType)
        {
            string text = raw[0].TrimStart();
            // Example for int[]: "1,2" is simple text, while "[1,2]" (JSON) and "<ArrayOfInt…"
            // (XML) are not. Several repeated values are always treated as simple items.
            return raw.Length > 1 || (IsSimple(arrayType.GetElementType()) && !text.StartsWith("[") && !text.StartsWith("<"));
        }

        private static object ConvertValue(string value, Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                // For a Nullable type, blank or whitespace text gives null. Any other text
                // converts to the underlying type.
                return value.Trim() == "" ? null : ConvertValue(value, underlying);
            }
            if (type == typeof(string))
            {
                return value;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, value, true);
            }
            if (type == typeof(bool))
            {
                // Accepts 1, on and true, and treats blank, 0, off and false as false, all without
                // regard to case. Any other text goes to bool.Parse, which throws and leads to a
                // 400.
                switch (value.Trim().ToLowerInvariant())
                {
                    case "1":
                    case "on":
                    case "true":
                        return true;
                    case "":
                    case "0":
                    case "off":
                    case "false":
                        return false;
                }
                return bool.Parse(value);
            }
            if (type == typeof(DateTime))
            {
                // The invariant round-trip parse is tried first, so ISO 8601 text keeps its UTC or
                // offset kind. Only if it fails is the current culture used.
                if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime date))
                {
                    return date;
                }
                return DateTime.Parse(value, LoadPack.CurrentCulture);
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                try
                {
                    // The invariant culture is tried first, so "1.5" parses. Only a
                    // FormatException retries with the current culture, for example "1,5" where
                    // the comma is the decimal separator. An overflow is not retried.
                    return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    return Convert.ChangeType(value, type, LoadPack.CurrentCulture);
                }
            }
            if (IsSimple(type))
            {
                // Covers the remaining simple types, DateTimeOffset, Guid and TimeSpan, through
                // their invariant converters.
                return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
            }

            string text = value.TrimStart();
            // Text starting with "<" is read as XML with DTDs prohibited and no resolver, so no
            // external resource is loaded during parsing.
            if (text.StartsWith("<"))
            {
                using (var reader = XmlReader.Create(new StringReader(text), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    return new XmlSerializer(type).Deserialize(reader);
                }
            }
            // Any other object text is read as JSON, with date-like strings parsed as DateTime.
            return JsonConvert.DeserializeObject(value, type, new JsonSerializerSettings { DateParseHandling = DateParseHandling.DateTime });
        }

        #endregion

        #region Résultat

        /// <summary>
        /// Ecrit le résultat : JSON, ou texte simple pour un type simple, ou XML
        /// </summary>
        private static void WriteResult(HttpResponse response, bool json, object result, Type declaredType)
        {
            // With output=json every result, null included, is written through the JSON
            // serializer, and none of the rules below apply.
            if (json)
            {
                RestApiSerializer.Write(response, HttpStatusCode.OK, ReturnDataCoding.JSON, result);
                return;
            }
            if (result == null)
            {
                // A null result gives an empty 200 response.
                response.ConfigureResponse(HttpStatusCode.OK);
                return;
            }
            if (IsSimple(result.GetType()))
            {
                // Simple values are written in invariant form. A DateTime uses the sortable "s"
                // pattern, which has no fraction and no time zone, and numbers always use "." as
                // the decimal separator.
                string text = result is DateTime date ? date.ToString("s", CultureInfo.InvariantCulture) : Convert.ToString(result, CultureInfo.InvariantCulture);
                response.ConfigureResponseString(text, "text/plain; charset=utf-8");
                return;
            }

            // une énumération (liste paresseuse, interface) est rendue comme un tableau de ses éléments
            Type enumerable = declaredType.IsGenericType && declaredType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? declaredType
                : declaredType.IsInterface ? declaredType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)) : null;
            // XmlSerializer cannot serialize an interface type or a lazy iterator. Such a result
            // is copied into an array of the declared element type, so a method declared as
            // IEnumerable<Foo> that yields items returns Foo[]. A declared concrete type such as
            // List<Foo> is serialized as it is.
            if (enumerable != null)
            {
                Type elementType = enumerable.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                foreach (object item in (IEnumerable)result)
                {
                    list.Add(item);
                }
                Array array = Array.CreateInstance(elementType, list.Count);
                list.CopyTo(array, 0);
                result = array;
            }

            // The serializer uses the runtime type, so a subclass returned for a declared base
            // class is written with its own members.
            var serializer = new XmlSerializer(result.GetType());
            using (Stream stream = response.ConfigureResponseStream("text/xml; charset=utf-8", HttpStatusCode.OK))
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                serializer.Serialize(writer, result);
            }
        }

        /// <summary>
        /// Ecrit une erreur : une <see cref="RestApiError"/> en JSON, ou le message en texte
        /// </summary>
        private static void WriteError(HttpResponse response, bool json, HttpStatusCode code, string message)
        {
            if (json)
            {
                // In JSON the error is wrapped in a RestApiError and sent with the chosen status
                // code. Otherwise the message is sent as plain text with that code.
                RestApiSerializer.Write(response, code, ReturnDataCoding.JSON, new RestApiError(message));
            }
            else
            {
                response.ConfigureResponseString(message, "text/plain; charset=utf-8", code);
            }
        }

        #endregion
    }
}
