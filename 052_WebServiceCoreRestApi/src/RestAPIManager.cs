/*
 * Exposes the public methods of IRestAPI classes as HTTP routes on an embedded HttpServer, and
 * serves Markdown and OpenAPI documentation for them. AddAPIFromInstance, reached directly or
 * through AddAPIFromType and AutodetectAPI, reflects over methods tagged with RestApiAttribute.
 * CreateResourceFromMethod turns each such method into a RestApiResource, and the resources are
 * grouped by path and HTTP verb before one server callback is registered per path. For each call,
 * ExecuteResourceAsync checks the service state, takes up to three semaphores, resolves a session
 * from x-api-key or a token, checks access and binds each parameter from a resolver, the query,
 * the path or the body. It then invokes the method and writes the result as JSON or XML.
 * Registration also fills the shared _Documentation map that PublishDoc reads, so documentation
 * should be published after the APIs are added.
 */
using EmbeddedHttpServer;
using EmbeddedHttpServer.Constants;
using EmbeddedHttpServer.Core;
using EmbeddedHttpServer.Exceptions;
using EmbeddedHttpServer.Utils;
using IOLicence;
using LoadResources;
using logger;
using Markdig;
using Microsoft.OpenApi.Models;
using Microsoft.OpenApi.Writers;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RepGestionBase;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using TemplateObjet;
using TemplateObjet.API;
using WebServiceCore.API;

namespace WebServiceCore.RestApi
{
    /// <summary>
    /// Contrôleur pour les fonctions d'API REST.
    /// <para>
    /// Permet de désigner une classe dont les méthodes seront automatiquement exposés via un serveur HTTP ou HTTPS.
    /// </para>
    /// </summary>
    /// <remarks>
    /// <para>
    /// Le contrôleur RestAPI requiert un <see cref="EmbeddedHttpServer.HttpServer"/> pour pouvoir accepter les connexions
    /// HTTP et HTTPS.
    /// </para>
    /// <para>
    /// Pour créer une fonction d'API REST, vous devez dans un premier temps la désigner en tant que telle et indiquer un
    /// chemin d'accès avec l'attribut <see cref="RestApiAttribute"/> :
    /// </para>
    /// <code>
    /// [RestApi("/whoami")]
    /// public APIUser GetUser()
    /// {
    ///     return APIUser.GetUser(HttpRequest);
    /// }
    /// </code>
    /// <para>
    /// Ce qui indique que la méthode GetUser sera accessible via la méthode GET sur l'adresse http://localhost:port/whoami
    /// par exemple. Le type de retour est un objet qui sera sérialisé en JSON ou en XML.
    /// </para>
    /// <para>
    /// Les arguments de la fonction font également partie de la définition :
    /// </para>
    /// <code>
    /// [RestApi("/needProfile/sub/3")]
    /// public bool TestIfYouNeedProfile(int levelMin)
    /// </code>
    /// <para>
    /// La fonction TestIfYouNeedProfile sera accessible via la méthode GET avec l'adresse
    /// http://localhost:port/needProfile/sub/3?levelMin=10 et retournera un résultat de type booléen.
    /// </para>
    /// <para>
    /// Le contrôleur réalise les conversions de type nécessaires.
    /// </para>
    /// </remarks>
    /// <seealso cref="RestApiAttribute"/>
    public class RestAPIManager : APIManager
    {
        /// <summary>
        /// Taille maximum acceptée pour le corps de la requête (cent mégaoctets)
        /// </summary>
        public const long MAX_BODY_SIZE = 1_048_576L * 100L;

        /// <summary>
        /// Nombre maximal de requêtes pour un utilisateur
        /// </summary>
        public const int MAX_REQUEST_BY_REQUESTER = 5;
        /// <summary>
        /// Délai d'acquisition d'une ressource pour une API (cinq minutes)
        /// </summary>
        public const int MAX_REQUEST_RESOURCE_TIME = 1000 * 60 * 5; // 5 minutes

        /// <summary>
        /// Le serveur HTTP ou HTTPS qui héberge cette instance.
        /// </summary>
        /// <seealso cref="HttpServer"/>
        private HttpServer _HttpServer;

        /// <summary>
        /// Notifie si le service est activé
        /// </summary>
        public bool IsServiceEnabled { get; set; } = true;

        /// <summary>
        /// Used with Split and a count of 2 on the x-api-key value, so only the first '/' separates
        /// the session uid from the secret, and the secret may itself contain slashes.
        /// </summary>
        private char[] _SessionSeparator = { '/' };
        /// <summary>
        /// Caches the instances that GetAPIInstance creates itself, one per type, so registering
        /// the same type again reuses the same object; instances supplied through the resolve event
        /// are not stored here.
        /// </summary>
        private ConcurrentDictionary<Type, object> _SelfCreatedInstances = new ConcurrentDictionary<Type, object>();

        private List<MethodInfo> _CollectedPlugsMethod = new List<MethodInfo>();

        /// <summary>
        /// Keyed by API name and shared by every type registered under that name; each entry
        /// gathers the routes for the OpenAPI output and the assemblies whose manifest resources
        /// hold the Markdown pages.
        /// </summary>
        private Dictionary<string, Documentation> _Documentation = new Dictionary<string, Documentation>();
        /// <summary>
        /// Child log created from the server's logs under the apiName prefix; it receives
        /// registration failures and the warnings written when a concurrency limiter rejects a
        /// request.
        /// </summary>
        private readonly ULog _Logs;

        /// <summary>
        /// Constructeur de contrôleur API REST
        /// </summary>
        /// <param name="httpServer">le serveur HTTP ou HTTPS en fonctionnement</param>
        /// <param name="daemon">le dæmon de réplication associé</param>
        /// <param name="apiName">le préfixe du tracker des accès</param>
        public RestAPIManager(HttpServer httpServer, ReplicationDaemon daemon, string apiName = "rest-api") : base(daemon)
        {
            _HttpServer = httpServer;
            // httpServer is dereferenced here, so passing null fails in the constructor rather
            // than on the first request.
            _Logs = httpServer.Logs.CreateLogOperation(apiName);

            // à cause d'une limitation non désirée du C#, on ne peut pas utiliser des delegate paramétrés sur le type
            // héritant de la contrainte avec ce type ainsi on utilise une arrow function :

            SetInjectionResolver<RestAPIManager>((args) =>
            {
                // A parameter of type RestAPIManager receives this manager itself; the resolvers
                // that follow take their value from the per-request arguments.
                return this;
            });
            SetInjectionResolver<HttpServer>((args) =>
            {
                return args.HttpServer;
            });
            SetInjectionResolver<HttpResponse>((args) =>
            {
                return args.HttpResponse;
            });
            SetInjectionResolver<HttpRequest>((args) =>
            {
                // The request is reached through the response object, which is the only
                // per-request handle the arguments carry for it.
                return args.HttpResponse.Request;
            });
            SetInjectionResolver<WebSession>((args) =>
            {
                // The cast uses as, so when the request has no session, or a session of another
                // HttpSession type, the injected value is null.
                return args.HttpResponse.Request.Session as WebSession;
            });
        }

        /// <summary>
        /// Cette méthode est appellée lorsqu'une resource demande une session mais que cette session n'existe pas déjà.
        /// </summary>
        /// <param name="tt">superviseur de traitements</param>
        /// <param name="lnk">la réponse HTTP propre à la connexion qui demande la création de session</param>
        /// <param name="sessionUid">nom du compte associé</param>
        /// <param name="sessionSecret">clé d'authentification du compte associé</param>
        /// <returns>Retournez une section d'API avec <see cref="HttpStatusCode.OK"/> si la session a pu être créée</returns>
        protected virtual Task<RestApiResult<WebSession>> OnSessionOpenRequiredAsync(ProgressTraitment tt, HttpResponse lnk, string sessionUid, string sessionSecret)
        {
            // The default reports NotImplemented. Because ExecuteResourceAsync writes any non-OK
            // result and stops, a subclass must override this before an x-api-key that names an
            // unknown session can open a new one.
            return Task.FromResult<RestApiResult<WebSession>>(new RestApiResult(HttpStatusCode.NotImplemented));
        }


        /// <summary>
        /// Holds every verb registered for one route path, keyed by the HTTP method string; a
        /// second registration of the same verb on the same path replaces the first.
        /// </summary>
        private class RestApiLocator
        {
            public ConcurrentDictionary<string, RestApiResource> Actions = new ConcurrentDictionary<string, RestApiResource>();
        }

        /// <summary>
        /// Everything needed to serve one verb on one path, built once at registration and shared
        /// by all the requests that hit it.
        /// </summary>
        private class RestApiResource
        {
            public string ApiName;
            public string Path;
            public string HttpMethod;
            public MethodInfo Method;
            public object ApiInstance;
            public RestApiAttribute Attr;
            public NeedSessionOptions NeedSessionOptions;
            public CSTRights[][] NeededRights;
            public RestApiParamInfo[] Params;
            /// <summary>
            /// Caps concurrent executions of this resource across all callers; it stays null when
            /// AllowedConcurrentRequests is zero or negative, which means no cap.
            /// </summary>
            internal readonly SemaphoreSlim ApiRequestLimiter;
            private PropertyInfo _AsyncResultGetter;
            public PropertyInfo AsyncResultGetter
            {
                get
                {
                    // Task<T> derives directly from Task, so this test matches generic tasks only,
                    // and the getter is cached on first use; for plain Task, void or synchronous
                    // types the getter stays null and is never used.
                    if (_AsyncResultGetter is null && Method.ReturnType.BaseType == typeof(Task))
                    {
                        _AsyncResultGetter = Method.ReturnType.GetProperty("Result");
                    }

                    return _AsyncResultGetter;
                }
            }

            /// <summary>
            /// Initial value only; the constructor always overwrites it with the value given by
            /// CreateResourceFromMethod.
            /// </summary>
            public string ResponseContentType = "application/octet-stream";

            public RestApiResource(string apiName, string path, string httpMethod, MethodInfo Method, string responseContentType, object apiInstance, RestApiAttribute Attr, NeedSessionOptions needSessionOptions, CSTRights[][] neededRights, RestApiParamInfo[] parameters)
            {
                ApiName = apiName;
                Path = path;
                HttpMethod = httpMethod;
                this.Method = Method;
                ApiInstance = apiInstance;
                this.Attr = Attr;
                NeedSessionOptions = needSessionOptions;
                NeededRights = neededRights;
                Params = parameters;
                ResponseContentType = responseContentType;

                // With AllowedConcurrentRequests = 3, at most three requests run this resource at
                // the same time; the fourth waits in ExecuteResourceAsync for up to
                // MAX_REQUEST_RESOURCE_TIME and then receives 503.
                if (Attr.AllowedConcurrentRequests > 0)
                {
                    ApiRequestLimiter = new SemaphoreSlim(Attr.AllowedConcurrentRequests);
                }
            }
        }

        /// <summary>
        /// Ajouter les méthodes d'un type (classe) indiqué qui est annoté par <see cref="RestApiAttribute"/> et utilise
        /// l'interface <see cref="IRestAPI"/>
        /// </summary>
        /// <param name="apiName">Préfixe du nom de l'API</param>
        /// <param name="apiPath">Préfixe de la route de l'API</param>
        /// <param name="type">Le type possédant les méthodes</param>
        /// <remarks>
        /// <para>
        /// Pour ajouter ces méthodes, l'instance avec laquelle les méthodes seront appelées doit pouvoir d'abord être
        /// instanciée de manière statique. Pour ce faire, on cherche dans les assemblys chargés actuellement un type
        /// correspondant au type demandé (avec un filtre là-dessus évidemment). Le premier type obtenu sera instancié.
        /// Il n'est pas possible de demander une instanciation plus particulière (par exemple avec des arguments). Le cas
        /// échéant, passez l'instance déjà instanciée à la méthode <see cref="AddAPIFromInstance"/>
        /// </para>
        /// </remarks>
        /// <seealso cref="AutodetectAPI"/>
        /// <seealso cref="AddAPIFromInstance"/>
        public void AddAPIFromType(string apiName, string apiPath, Type type)
        {
            // The instance is obtained outside AddAPIFromInstance's try block, so a creation
            // failure propagates to the caller; AutodetectAPI catches and logs it for each type.
            AddAPIFromInstance(apiName, apiPath, GetAPIInstance(type));
        }

        /// <summary>
        /// Ajouter les méthodes d'un object qui sont annotées par <see cref="RestApiAttribute"/>. L'instance en revanche
        /// doit implémenter l'interface <see cref="IRestAPI"/>. La raison est que ce serveur embarqué ainsi que l'outil
        /// <see cref="APIManager"/> fournit des utilitaires pour trier automatiquement les instances sans processus
        /// intermédiaire.
        /// </summary>
        /// <param name="apiName">Préfixe du nom de l'API</param>
        /// <param name="apiPath">Préfixe de la route de l'API</param>
        /// <param name="instance">L'instance qui expose les méthodes</param>
        public void AddAPIFromInstance(string apiName, string apiPath, object instance)
        {
            // Read before the try block, so a null instance throws to the caller instead of being
            // logged.
            Type type = instance.GetType();

            try
            {
                if (type.IsClass)
                {
                    bool isAPI = false;

                    // GetInterfaces also returns inherited interfaces, so a class qualifies when
                    // any of its base classes implements IRestAPI.
                    foreach (Type t in type.GetInterfaces())
                    {
                        isAPI |= t == typeof(IRestAPI);
                    }

                    if (isAPI == false)
                    {
                        // Thrown inside the try block, so it is only logged by the catch below;
                        // the caller sees no error and nothing is registered.
                        throw new LException("Le type {0} n'est pas une API", type.Name);
                    }

                    // Routes are collected here first and pushed to the server only after every
                    // method has been processed, so an exception part way through registers no
                    // route for this type.
                    Dictionary<string, RestApiLocator> newResources = new Dictionary<string, RestApiLocator>();

                    Dictionary<string, MethodInfo> allMethods = new Dictionary<string, MethodInfo>();

                    // Methods named in RestApiImportAttribute are added first; the type's own
                    // methods below use the same "DeclaringType.Name" key. Overloads therefore
                    // share one key, and only the last one enumerated is kept.
                    foreach (RestApiImportAttribute attr in type.GetCustomAttributes(typeof(RestApiImportAttribute), true))
                    {
                        foreach (var methodInfo in attr.MethodsToImport)
                        {
                            allMethods[methodInfo.DeclaringType + "." + methodInfo.Name] = methodInfo;
                        }
                    }

                    foreach (var methodInfo in type.GetMethods())
                    {
                        allMethods[methodInfo.DeclaringType + "." + methodInfo.Name] = methodInfo;
                    }

                    // The class-level RestApiNeedSession option is the default for every method;
                    // it is null when the attribute is absent, and CreateResourceFromMethod then
                    // decides per method.
                    NeedSessionOptions? needSessionOptions = type.GetCustomAttribute<RestApiNeedSessionAttribute>()?.Options;

                    foreach (MethodInfo method in allMethods.Values)
                    {
                        // GetMethods also returns inherited members such as those of object; only
                        // methods carrying RestApiAttribute become routes.
                        RestApiAttribute attr = method.GetCustomAttribute<RestApiAttribute>();

                        if (attr is null)
                        {
                            continue;
                        }

                        // CreateResourceFromMethod throws when a method name has no recognised
                        // verb prefix; the catch below then aborts the whole type, so none of its
                        // routes reach the server.
                        RestApiResource resourceToAddInfo = CreateResourceFromMethod(apiName, apiPath, method, instance, needSessionOptions, attr);
                        if (resourceToAddInfo != null)
                        {
                            if (!newResources.ContainsKey(resourceToAddInfo.Path))
                            {
                                newResources.Add(resourceToAddInfo.Path, new RestApiLocator());
                            }

                            // Keyed by verb, so for example GetUser and DeleteUser with the same
                            // route share one locator, and the server callback picks between them
                            // by request method.
                            newResources[resourceToAddInfo.Path].Actions[resourceToAddInfo.HttpMethod] = resourceToAddInfo;

                            // One documentation entry exists per API name; AutodetectAPI gives
                            // every type under the same second namespace segment the same name, so
                            // their routes merge into one page.
                            if (!_Documentation.ContainsKey(apiName))
                            {
                                _Documentation.Add(apiName, new Documentation() { ApiName = apiName });
                            }

                            Documentation doc = _Documentation[apiName];
                            doc.Routes.Add(new Route() { Path = resourceToAddInfo.Path, Method = method });
                            // A HashSet, so each assembly is recorded once; FetchDocResource later
                            // searches only these assemblies for the API's Markdown resources.
                            doc.Assemblies.Add(type.Assembly);
                        }
                    }

                    if (_Documentation.ContainsKey(apiName))
                    {
                        // Sorting uses string.CompareTo, a culture-sensitive comparison, and
                        // re-sorts the full list on each registration, so routes from several
                        // types end up interleaved by path.
                        _Documentation[apiName].Routes.Sort((Route a, Route b) =>
                        {
                            return a.Path.CompareTo(b.Path);
                        });
                    }


                    Regex pathParamsReplacer = new Regex(@"/\{([^/]+)\}");
                    foreach (var resource in newResources)
                    {
                        string path = pathParamsReplacer.Replace(resource.Key, "/*");

                        // One server resource per distinct path. The callback captures its locator
                        // and dispatches on the request's method at call time.
                        _HttpServer.AddResource(new HttpResourceFromCallbackAsync(path, async (lnk) =>
                        {
                            if (resource.Value.Actions.TryGetValue(lnk.Request.Method, out RestApiResource tResource))
                            {
                                await ExecuteResourceAsync(lnk, tResource).ConfigureAwait(false);
                            }
                            else if (lnk.Request.Method == HttpServer.METHOD_OPTIONS)
                            {
                                // OPTIONS is answered with CORS headers only when no method
                                // handles it explicitly, which serves browser preflight requests.
                                HandleCORS(lnk);
                            }
                            else
                            {
                                // The final true marks the error as an API error, so the catch in
                                // ExecuteResourceAsync skips its warning log for it; here the
                                // exception is thrown to the server, which decides how to report
                                // it.
                                throw new HttpErrorException(HttpStatusCode.MethodNotAllowed, string.Format("Cette API ne prend pas en charge la méthode {0}", lnk.Request.Method), true);
                            }
                        }));
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so a caller cannot tell from the return whether
                // the type was registered.
                _Logs.Log(LogLevel.ERR, "Impossible d'ajouter l'API de type {0}", e, type.Name);
            }
        }

        /// <summary>
        /// Obtenir l'instance pour l'API (première instance qui utilise <see cref="RestApiAttribute"/>)
        /// </summary>
        /// <param name="apiType">Type parent</param>
        /// <returns>L'instance propre à l'API</returns>
        public object GetAPIInstance(Type apiType)
        {
            // Resolution order: first the OnResolvePlugsInstance hook, which may supply a ready
            // instance; then the cache of instances created here; finally a new instance.
            var resolveEvt = new ResolvePlugsInstanceEventArgs(_HttpServer, apiType);
            OnResolvePlugsInstance(resolveEvt);
            object apiInstance = resolveEvt.InstanceResolved;

            if (!(apiInstance is null))
            {
                return apiInstance;
            }

            _SelfCreatedInstances.TryGetValue(apiType, out apiInstance);

            if (!(apiInstance is null))
            {
                return apiInstance;
            }

            // Assembly.CreateInstance uses the public parameterless constructor and returns null
            // when the type name is not found; a type without such a constructor throws
            // MissingMethodException instead.
            apiInstance = apiType.Assembly.CreateInstance(apiType.FullName);

            if (apiInstance is null)
            {
                throw new Exception(string.Format("Impossible de créer une instance du type demandé ({0})", apiType.FullName));
            }

            _SelfCreatedInstances.TryAdd(apiType, apiInstance);
            // Only instances created here are cached and passed to SetInjectionSingleton;
            // instances supplied by the resolve hook are handed back as they are.
            SetInjectionSingleton(apiInstance);
            return apiInstance;
        }

        /// <summary>
        /// Ajouter automatiquement les fonctions d'API REST en utilisant les assemblies chargées en mémoire.
        /// </summary>
        /// <param name="apiPath">Préfixe pour les routes</param>
        public void AutodetectAPI(string apiPath)
        {
            // Only assemblies already loaded when this runs are scanned; assemblies loaded later
            // need another call or an explicit AddAPIFromType.
            foreach (var currentAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    // GetTypes throws when some types in an assembly cannot be loaded; the outer
                    // catch then logs and skips the whole assembly, while the inner catch isolates
                    // failures of single types.
                    foreach (Type t in currentAssembly.GetTypes())
                    {
                        try
                        {
                            if (t.IsClass)
                            {
                                bool isAPI = false;

                                foreach (Type intfType in t.GetInterfaces())
                                {
                                    isAPI |= intfType == typeof(IRestAPI);
                                }

                                if (isAPI)
                                {
                                    // Nested types use '+', so it is replaced first. Example: type
                                    // "Root.Core.Users+Admin" with apiPath "api" yields API name
                                    // "Core" and route prefix "api/Core/Users/Admin"; the first
                                    // namespace segment is dropped, and types with fewer than
                                    // three segments are skipped.
                                    var nameParts = t.FullName.Replace("+", ".").Split('.');

                                    if (nameParts.Length > 2)
                                    {
                                        string path = apiPath + (apiPath != "" ? "/" : "") + string.Join("/", nameParts.Skip(1));
                                        AddAPIFromType(nameParts[1], path, t);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            _Logs.Log(LogLevel.ERR, "Impossible d'ajouter le type {0}", e, t.Name);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Reading the assembly name can itself throw for a broken assembly, so a
                    // second message without the name is logged as a fallback.
                    try
                    {
                        _Logs.Log(LogLevel.ERR, "Impossible de charger un assembly {0}", e, currentAssembly.GetName().Name);
                    }
                    catch
                    {
                        _Logs.Log(LogLevel.ERR, "Impossible de charger un assembly !", e);
                    }
                }
            }
        }

        /// <summary>
        /// The first dot-separated segment picks the API, and each of its assemblies is searched
        /// for a manifest resource named exactly so, or containing "." plus the name. For example,
        /// "Core.README.md" matches "Some.Docs.Core.README.md". The first match wins, the result is
        /// null when nothing matches, and the caller owns the returned stream.
        /// </summary>
        private Stream FetchDocResource(string resourceName)
        {
            string[] docNameParts = resourceName.Split('.');

            if (_Documentation.ContainsKey(docNameParts[0]))
            {
                string truncResourceName = "." + resourceName;
                foreach (Assembly doAssembly in _Documentation[docNameParts[0]].Assemblies)
                {
                    foreach (string nameA in doAssembly.GetManifestResourceNames())
                    {
                        if (nameA == resourceName || nameA.Contains(truncResourceName))
                        {
                            return doAssembly.GetManifestResourceStream(nameA);
                        }
                    }
                }
            }

            return null;
        }

        private string FetchSummaryDocResource(string resourceName)
        {
            // The first non-blank line of the README serves as a one-line summary in the index
            // table; an empty string is returned when no README exists or every line is blank.
            Stream docFile = FetchDocResource(resourceName);

            if (docFile != null)
            {
                // let's read first non-empty line

                using (StreamReader readerDoc = new StreamReader(docFile))
                {
                    while (!readerDoc.EndOfStream)
                    {
                        string line = readerDoc.ReadLine();
                        if (line != null && line.Trim() != "")
                        {
                            return line;
                        }
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Loads the HTML template from this assembly, fills the title and version placeholders,
        /// and renders the Markdown with Markdig, using the Bootstrap, emoji and advanced
        /// extensions. The Markdown is inserted last, so placeholder text inside the Markdown
        /// itself is left as it is.
        /// </summary>
        private async Task<string> BuildDocFromMD(string apiTitle, string documentTitle, string resource)
        {
            StringBuilder documentation = new StringBuilder();

            using (StreamReader reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("WebServiceCore.RestApi.Resources.doc.html")))
            {
                documentation.Append(await reader.ReadToEndAsync());
            }

            documentation.Replace("{{apiTitle}}", apiTitle);
            documentation.Replace("{{version}}", LoadPack.ProductVersion.ToString());
            documentation.Replace("{{documentTitle}}", documentTitle);

            MarkdownPipeline pipeline = new MarkdownPipelineBuilder()
                .UseBootstrap()
                .UseEmojiAndSmiley(true)
                .UseAdvancedExtensions()
                .Build();
            documentation.Replace("{{outlet}}", Markdown.ToHtml(resource, pipeline));

            return documentation.ToString();
        }

        /// <summary>
        /// Pairs a route path with its method for the OpenAPI builder; ToString returns the path so
        /// the route prints as its route.
        /// </summary>
        internal class Route
        {
            public string Path;
            public MethodInfo Method;

            public override string ToString()
            {
                return Path;
            }
        }

        /// <summary>
        /// README holds only the summary line that PublishDoc computes, not the whole file; Routes
        /// and Assemblies are filled by AddAPIFromInstance.
        /// </summary>
        internal class Documentation
        {
            public string ApiName;
            public string README;
            public List<Route> Routes = new List<Route>();
            public HashSet<Assembly> Assemblies = new HashSet<Assembly>();
        }

        /// <summary>
        /// Publier la documentation en Swagger (OpenAPI v2 & v3) et la documentation Markdown
        /// </summary>
        /// <param name="apiPath">Le chemin d'accès vers les contrôleurs qui produisent la documentation</param>
        /// <param name="generatePrivateDoc">Inclure la documentation technique sur la réplication et la synchronisation de fichiers</param>
        /// <param name="docPath">Indiquer un autre chemin d'accès pour exposer la documentation (obtenue à partir de <see ref="apiPath"/></param>
        public void PublishDoc(string apiPath, bool generatePrivateDoc, string docPath = null)
        {
            // Without a separate docPath, the documentation is served under the same prefix as the
            // APIs.
            if (docPath is null)
            {
                docPath = apiPath;
            }

            // Summaries, and the per-API routes registered at the end, are computed only for APIs
            // registered before this call; APIs added later get neither.
            foreach (var documentationContainer in _Documentation)
            {
                documentationContainer.Value.README = FetchSummaryDocResource(documentationContainer.Key + ".README.md");
            }

            // The stylesheet is mounted at a fixed "/api/doc.css", whatever docPath is.
            _HttpServer.AddResource(new HttpResourceFromManifest("/api/doc.css", "WebServiceCore.RestApi.Resources.doc.css", null, null, false, HttpZipTransferPolicy.IfSupported));
            // One callback serves three modes chosen by the query string: "ressource" streams a
            // raw manifest file, "doc" renders an API page or a topic page, and no parameter
            // renders the index of APIs.
            _HttpServer.AddResource(new HttpResourceFromCallbackAsync(docPath, async (HttpResponse lnk) =>
            {
                string apiName = "Index";
                StringBuilder apiDocBuilder = new StringBuilder();

                // Example: "?ressource=Core.diagram.png" streams the matching resource with the
                // content type for the "png" extension; when nothing is found, handling falls
                // through to the doc and index modes.
                if (lnk.Request.QueryData["ressource"] != null)
                {
                    string k = lnk.Request.QueryData["ressource"];

                    string[] docNameParts = k.Split('.');

                    if (_Documentation.ContainsKey(docNameParts[0]))
                    {
                        Stream docFile = FetchDocResource(k);

                        if (docFile != null)
                        {
                            lnk.ConfigureResponseStream(docFile, HttpResource.GetContentTypeFromFileExtension(docNameParts.Last()), HttpStatusCode.OK, false);
                            return;
                        }
                    }
                }

                if (lnk.Request.QueryData["doc"] != null)
                {
                    string docName = lnk.Request.QueryData["doc"];

                    string[] docNameParts = docName.Split('.');

                    if (_Documentation.ContainsKey(docNameParts[0]))
                    {
                        // The API name becomes the HTML page title; it stays "Index" for unknown
                        // APIs and for the index page.
                        apiName = docNameParts[0];

                        // A bare API name such as "Core" builds the main page from the README and
                        // route table; a dotted name such as "Core.Security" loads the topic file
                        // "Core.Security.md" instead.
                        if (apiName == docName)
                        {
                            // Main doc
                            Documentation doc = _Documentation[apiName];
                            apiDocBuilder.AppendLine("# API " + apiName);

                            apiDocBuilder.AppendLine(doc.README);
                            apiDocBuilder.AppendLine();

                            apiDocBuilder.AppendLine("Une interface ainsi que la documentation technique au format *OpenAPI* est mise à votre disposition ici : ");
                            apiDocBuilder.AppendLine($"[/api/{apiName}](/api/{apiName})");
                            apiDocBuilder.AppendLine();

                            apiDocBuilder.AppendLine("[Voir la liste des API disponibles](/api).");
                            apiDocBuilder.AppendLine();

                            Stream readmeFile = FetchDocResource(docName + ".README.md");
                            if (readmeFile != null)
                            {
                                using (StreamReader readerDoc = new StreamReader(readmeFile))
                                {
                                    // State machine that drops the README's first paragraph, whose
                                    // first line was already printed from doc.README: 0 until the
                                    // first non-blank line, then 1, and a following blank line
                                    // raises it past 1. With lines "Summary", "more", "", "Body",
                                    // only "Body" is copied.
                                    int skip = 0;
                                    while (!readerDoc.EndOfStream)
                                    {
                                        string line = readerDoc.ReadLine();

                                        if (skip > 1)
                                        {
                                            apiDocBuilder.AppendLine(line);
                                        }
                                        else if (line.Trim() != "")
                                        {
                                            skip = 1;
                                        }
                                        else if (skip > 0)
                                        {
                                            skip++;
                                        }
                                    }
                                }
                            }

                            apiDocBuilder.AppendLine("## Identification et sécurité");
                            apiDocBuilder.AppendLine("Pour connaître les modalités de connexion aux API et en savoir plus sur la sécurité générale requis par le système, vous pouvez consulter");
                            apiDocBuilder.AppendLine("le [guide de l'identification](/api?doc=Core.Security).");
                            apiDocBuilder.AppendLine();


                            // Built only to enumerate paths for the table, with the base path
                            // fixed to "/api" and the private documentation always included,
                            // whatever generatePrivateDoc says.
                            OpenApiDocument builtDoc = new OpenAPIAutoBuilder(lnk.Request, this, true).BuildDocumentation("/api", doc);
                            apiDocBuilder.AppendLine();
                            apiDocBuilder.AppendLine("## Liste des ressources");
                            apiDocBuilder.AppendLine("Le tableau ci-dessous liste les ressources exposées. Pour une description approfondie des formats d'appel, des paramètres et des données, consultez ");
                            apiDocBuilder.AppendLine($"la [documentation *OpenApi* mise à disposition](/api/{apiName}).");
                            apiDocBuilder.AppendLine();
                            apiDocBuilder.AppendLine("| Chemin | Resource | GET | POST | PUT | DELETE |");
                            apiDocBuilder.AppendLine("| :------| :------- | :-: | :--: | :-: | :----: |");

                            // Maps each path to its description and the set of operations on it;
                            // the table has columns only for GET, POST, PUT and DELETE, so PATCH
                            // operations do not show.
                            var cd = new Dictionary<string, Tuple<string, HashSet<OperationType>>>();
                            foreach (KeyValuePair<string, OpenApiPathItem> item in builtDoc.Paths)
                            {
                                if (!cd.ContainsKey(item.Key))
                                {
                                    cd.Add(item.Key, new Tuple<string, HashSet<OperationType>>(item.Value.Description, new HashSet<OperationType>()));
                                }

                                foreach (KeyValuePair<OperationType, OpenApiOperation> op in item.Value.Operations)
                                {
                                    cd[item.Key].Item2.Add(op.Key);
                                }
                            }

                            foreach (var dp in cd)
                            {
                                // Each row writes the path as inline code, then the description,
                                // then a check mark or an empty cell for each of the four verbs,
                                // in column order.
                                apiDocBuilder.Append("| `");
                                apiDocBuilder.Append(dp.Key);
                                apiDocBuilder.Append("` | ");
                                apiDocBuilder.Append(dp.Value.Item1);
                                apiDocBuilder.Append(" |");

                                HashSet<OperationType> methods = dp.Value.Item2;

                                apiDocBuilder.Append(methods.Contains(OperationType.Get) ? " ✔️ |" : " |");
                                apiDocBuilder.Append(methods.Contains(OperationType.Post) ? " ✔️ |" : " |");
                                apiDocBuilder.Append(methods.Contains(OperationType.Put) ? " ✔️ |" : " |");
                                apiDocBuilder.Append(methods.Contains(OperationType.Delete) ? " ✔️ |" : " |");

                                apiDocBuilder.AppendLine();
                            }

                        }
                        else
                        {
                            // A missing topic file leaves the builder empty, which turns into the
                            // 404 page below.
                            Stream docFile = FetchDocResource(docName + ".md");

                            if (docFile != null)
                            {
                                using (StreamReader docTxt = new StreamReader(docFile))
                                {
                                    apiDocBuilder.AppendLine(await docTxt.ReadToEndAsync());
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The index template comes from this assembly; its {{outlet}} is replaced by a
                    // two-column table of the APIs that have at least one route, sorted by name,
                    // each linking to "?doc=Name" beside its summary.
                    using (StreamReader readmeIndex = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("WebServiceCore.RestApi.Resources.README.md")))
                    {
                        apiDocBuilder.Append(await readmeIndex.ReadToEndAsync());
                        StringBuilder apiList = new StringBuilder();
                        List<string> apiNames = new List<string>();

                        foreach (var doc in _Documentation)
                        {
                            if (doc.Value.Routes.Count > 0)
                            {
                                apiNames.Add(doc.Key);
                            }
                        }

                        apiNames.Sort();

                        apiList.AppendLine("|  |  |");
                        apiList.AppendLine("| :-- | :---------- |");
                        foreach (var apiNameRef in apiNames)
                        {
                            apiList.Append("| **");
                            apiList.Append($"[{apiNameRef}](/api?doc={apiNameRef})");
                            apiList.Append("** | ");
                            apiList.Append(_Documentation[apiNameRef].README);
                            apiList.AppendLine(" |");
                        }

                        apiDocBuilder.Replace("{{outlet}}", apiList.ToString());
                    }
                }

                HttpStatusCode responseCode = HttpStatusCode.OK;

                // Only the doc modes can leave the builder empty, for an unknown API or a missing
                // topic, since the index always contains its template.
                if (apiDocBuilder.Length == 0)
                {
                    apiDocBuilder.AppendLine("La documentation que vous cherchez est introuvable.");
                    apiDocBuilder.AppendLine();
                    apiDocBuilder.AppendLine("[Retour à l'index](/api)");
                    responseCode = HttpStatusCode.NotFound;
                }

                // "format=md" returns the raw Markdown; any other value, or none, wraps it in the
                // HTML template with a fixed API title.
                if (lnk.Request.QueryData["format"] == "md")
                {
                    lnk.ConfigureResponseString(apiDocBuilder, "text/markdown; charset=utf-8", responseCode);
                }
                else
                {
                    lnk.ConfigureResponseString(await BuildDocFromMD("API Polaris", apiName, apiDocBuilder.ToString()), "text/html; charset=utf-8", responseCode);
                }
            }));

            foreach (var doc in _Documentation)
            {
                // Each API gets its Swagger pages under docPath/Name and an OpenAPI base path of
                // apiPath/Name; with apiPath "/api" and API "Core", the base is "/api/Core".
                PublishDoc(doc.Key, apiPath + "/" + doc.Key, docPath + "/" + doc.Key, generatePrivateDoc);
            }
        }

        /// <summary>
        /// Publier la documentation en Swagger (OpenAPI v2 & v3)
        /// </summary>
        /// <param name="docName">nom du document</param>
        /// <param name="apiPath">Le chemin d'accès vers les contrôleurs qui produisent la documentation</param>
        /// <param name="docPath">Indiquer un autre chemin d'accès pour exposer la documentation (obtenue à partir de <see ref="apiPath"/></param>
        /// <param name="generatePrivateDoc">Inclure la documentation technique sur la réplication et la synchronisation de fichiers</param>
        public void PublishDoc(string docName, string apiPath, string docPath, bool generatePrivateDoc)
        {
            // Throws KeyNotFoundException for an unknown name. The Documentation object is
            // captured by reference, so routes added to it later still appear in the generated
            // output.
            Documentation doc = _Documentation[docName];
            string basePath = apiPath;

            // The bare docPath redirects to docPath/, which serves the Swagger UI index page; the
            // UI scripts and stylesheet are mounted beside it under the same prefix.
            _HttpServer.AddResource(new HttpResourceRedirection(docPath, docPath + "/"));
            _HttpServer.AddResource(new HttpResourceFromManifest(docPath + "/", "WebServiceCore.RestApi.Resources.index.html"));
            foreach (string resName in new[] { "index.html", "swagger-ui.css", "swagger-ui.js", "swagger-ui-bundle.js", "swagger-ui-standalone-preset.js" })
            {
                _HttpServer.AddResource(new HttpResourceFromManifest(docPath + "/" + resName, "WebServiceCore.RestApi.Resources." + resName));
            }

            _HttpServer.AddResource(new HttpResourceFromCallback(docPath + "/docv2.json", (lnk) =>
            {
                List<string> hosts = new List<string>();
                if (!lnk.Request.IsSSL)
                {
                    hosts.Add("http://" + lnk.Request.URI.Host + ":" + lnk.Request.URI.Port);
                }
                hosts.Add("https://" + lnk.Request.URI.Host + ":" + lnk.GetSSLPort());

                OpenApiDocument apiDoc = BuildOADoc(lnk.Request, "Polaris " + docName, basePath, hosts, doc, generatePrivateDoc);

                using (StreamWriter w = new StreamWriter(lnk.ConfigureResponseStream("application/json; charset=utf-8", HttpStatusCode.OK)))
                {
                    // OpenAPI v2 output; the document is rebuilt on every request, so it always
                    // reflects the current routes.
                    apiDoc.SerializeAsV2(new OpenApiJsonWriter(w));
                }
            }));

            _HttpServer.AddResource(new HttpResourceFromCallback(docPath + "/doc.json", (lnk) =>
            {
                List<string> hosts = new List<string>();
                if (!lnk.Request.IsSSL)
                {
                    hosts.Add("http://" + lnk.Request.URI.Host + ":" + lnk.Request.URI.Port);
                }
                hosts.Add("https://" + lnk.Request.URI.Host + ":" + lnk.GetSSLPort());

                OpenApiDocument apiDoc = BuildOADoc(lnk.Request, "Polaris " + docName, basePath, hosts, doc, generatePrivateDoc);

                using (StreamWriter w = new StreamWriter(lnk.ConfigureResponseStream("application/json; charset=utf-8", HttpStatusCode.OK)))
                {
                    // Same document as docv2.json, written in OpenAPI v3 JSON form.
                    apiDoc.SerializeAsV3(new OpenApiJsonWriter(w));
                }
            }));

            _HttpServer.AddResource(new HttpResourceFromCallback(docPath + "/doc.yml", (lnk) =>
            {
                List<string> hosts = new List<string>();
                if (!lnk.Request.IsSSL)
                {
                    hosts.Add("http://" + lnk.Request.URI.Host + ":" + lnk.Request.URI.Port);
                }
                hosts.Add("https://" + lnk.Request.URI.Host + ":" + lnk.GetSSLPort());

                OpenApiDocument apiDoc = BuildOADoc(lnk.Request, "Polaris " + docName, basePath, hosts, doc, generatePrivateDoc);

                using (StreamWriter w = new StreamWriter(lnk.ConfigureResponseStream("application/x-yaml", HttpStatusCode.OK)))
                {
                    // Same v3 document again, written as YAML with its own content type.
                    apiDoc.SerializeAsV3(new OpenApiYamlWriter(w));
                }
            }));
        }

        private OpenApiDocument BuildOADoc(HttpRequest lnk, string apiTitle, string basePath, IEnumerable<string> hosts, Documentation documentation, bool generatePrivateDoc)
        {
            OpenAPIAutoBuilder builder = new OpenAPIAutoBuilder(lnk, this, generatePrivateDoc);

            OpenApiDocument apiDoc = builder.BuildDocumentation(basePath, documentation);

            foreach (string host in hosts)
            {
                // Each host becomes an OpenAPI server entry with the API base path appended, so
                // "Try it" calls in the UI target the real routes.
                apiDoc.Servers.Add(new OpenApiServer() { Url = host + basePath });
            }

            // The title is set after building, so it replaces whatever title the builder produced.
            apiDoc.Info.Title = apiTitle;
            return apiDoc;
        }

        private void HandleCORS(HttpResponse lnk)
        {
            // A non-empty Origin is echoed back as the allowed origin; without one, the wildcard
            // "*" is sent.
            if (lnk.Request.Origin != null && lnk.Request.Origin != "")
            {
                lnk.SetHeader("Access-Control-Allow-Origin", lnk.Request.Origin);
            }
            else
            {
                lnk.SetHeader("Access-Control-Allow-Origin", "*");
            }

            lnk.SetHeader("Access-Control-Allow-Headers", "*");
            lnk.SetHeader("Access-Control-Allow-Methods", "*");
            lnk.SetHeader("Access-Control-Expose-Headers", "*");
            lnk.SetHeader("Access-Control-Max-Age", "43200"); // 12h
            lnk.SetHeader("Permissions-Policy", "camera=(self), clipboard-read=(self), clipboard-write=(self)");
            lnk.SetHeader("X-Content-Type-Options", "no-sniff");
        }

        private void ConfigureResponse(HttpResponse response, HttpStatusCode responseCode, ReturnDataCoding dataEncoding, object resultToSerialize)
        {
            // XML serializes with the runtime type of the result, falling back to RestApiError
            // when the result is null; JSON uses Newtonsoft with ISO dates and indentation. Any
            // other encoding throws.
            switch (dataEncoding)
            {
                case ReturnDataCoding.XML:
                    using (Stream stream = response.ConfigureResponseStream("text/xml; charset=utf-8", responseCode))
                    {
                        XmlSerializer serializer = new XmlSerializer(resultToSerialize?.GetType() ?? typeof(RestApiError));

                        serializer.Serialize(stream, resultToSerialize);
                    }
                    break;
                case ReturnDataCoding.JSON:
                    using (Stream stream = response.ConfigureResponseStream("application/json; charset=utf-8", responseCode))
                    {
                        using (StreamWriter sw = new StreamWriter(stream))
                        {
                            JsonSerializer serializer = new JsonSerializer();
                            serializer.DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat;
                            serializer.Formatting = Newtonsoft.Json.Formatting.Indented;

                            // Clients opt in to enum names by putting the marker "enum_as_str;" in
                            // their User-Agent; otherwise enums are written as numbers.
                            if (response.Request.UserAgent.Contains("enum_as_str;"))
                            {
                                serializer.Converters.Add(new StringEnumConverter());
                            }

                            serializer.Serialize(sw, resultToSerialize);
                        }
                    }

                    break;
                default:
                    throw new NotSupportedException(string.Format("{0} n'est pas un format d'encodage de réponse pris en charge", dataEncoding));
            }
        }

        /// <summary>
        /// Exécuter une ressource d'API pour la requête reçue
        /// </summary>
        private async Task ExecuteResourceAsync(HttpResponse lnk, RestApiResource resource)
        {
            // While the service is disabled, every resource except those marked AlwaysAvailable
            // answers 503 in JSON, before CORS headers and Accept negotiation are applied.
            if (IsServiceEnabled == false && (resource.Attr?.AlwaysAvailable ?? false) == false)
            {
                ConfigureResponse(lnk, HttpStatusCode.ServiceUnavailable, ReturnDataCoding.JSON, new RestApiError("Le service n'est pas en mesure de répondre à votre requête, réessayez plus tard."));
                return;
            }

            HandleCORS(lnk);
            ReturnDataCoding returnDataCoding = ReturnDataCoding.JSON;

            // XML is chosen only when Accept is exactly "application/xml"; any other value,
            // including lists or quality parameters, gets JSON.
            if (lnk.Request.Accept == "application/xml")
            {
                returnDataCoding = ReturnDataCoding.XML;
            }

            // The path callback already dispatches by verb, so this only fires when a resource is
            // reached under another method.
            if (resource.HttpMethod != lnk.Request.Method)
            {
                ConfigureResponse(lnk, HttpStatusCode.MethodNotAllowed, returnDataCoding, new RestApiError($"Cette API ne prend pas en charge la méthode {resource.HttpMethod}"));
                return;
            }

            ProgressTraitment tt = lnk.Request.Traitment;
            using (ProgressTraitment.DoLogToken tok = tt.Doing("API {0} {1}", resource.HttpMethod, resource.ApiName + "." + resource.Method.Name))
            {
                // Three parallel arrays indexed by parameter position: the bound values, whether
                // the manager must dispose them, and the cleanup callbacks from resolvers; the
                // finally block walks them together.
                bool[] parametersNeedsDispose = new bool[resource.Params.Length];
                ResolvePlugsArgsArgs.CleanUpArgHandler[] cleanUps = new ResolvePlugsArgsArgs.CleanUpArgHandler[resource.Params.Length];
                object[] parametersData = new object[resource.Params.Length];
                // Each limiter variable is set only after its WaitAsync succeeds, so the finally
                // block releases exactly the semaphores this request holds; a rejected or
                // early-returning request releases nothing it never took.
                SemaphoreSlim apiRequestLimiter = null;
                SemaphoreSlim requestConcurrentAccessLimiter = null;
                SemaphoreSlim concurrentAccessLimiter = null;

                try
                {
                    SemaphoreSlim resourceLimiter = resource.ApiRequestLimiter;
                    if (resourceLimiter != null)
                    {
                        using (var dt = tt.Doing("Attente ressource API"))
                        {
                            // Times out after MAX_REQUEST_RESOURCE_TIME with a 503; if the
                            // request's token is cancelled, WaitAsync throws
                            // OperationCanceledException, which the generic catch answers with
                            // 500.
                            if (!await resourceLimiter.WaitAsync(MAX_REQUEST_RESOURCE_TIME, tt.CancellationToken).ConfigureAwait(false))
                            {
                                _Logs.Warning("Une requête a du être abandonnée car toutes les ressources pour cette entrée d'API sont utilisées ({0} {1})", resource.HttpMethod, resource.ApiName + "." + resource.Method.Name);
                                ConfigureResponse(lnk, HttpStatusCode.ServiceUnavailable, returnDataCoding, new RestApiError("Toutes les ressources pour cette entrée d'API sont actuellement utilisées et le service est surchargé. Veuillez réessayer plus tard."));
                                apiRequestLimiter = null;
                                return;
                            }
                        }
                        apiRequestLimiter = resourceLimiter;
                    }

                    WebSession session = null;

                    string sessionHeader = lnk.Request.Headers["x-api-key"];
                    // A non-empty x-api-key that does not start with "@token@" is read as
                    // "uid/secret". Otherwise the request uses token mode, with the token taken
                    // from after the "@token@" prefix or from the x-api-token header.
                    if (sessionHeader?.StartsWith("@token@") != true && sessionHeader is { Length: > 0 })
                    {
                        string[] sessionParts = sessionHeader.Split(_SessionSeparator, 2);

                        if (sessionParts.Length == 2)
                        {
                            // Sessions opened by key are stored under "__" plus the uid, which
                            // keeps them apart from token ids, looked up as they are; key
                            // "svc/abc" is looked up as "__svc".
                            session = _HttpServer.SessionsManager.FetchById("__" + sessionParts[0]) as WebSession;
                        }

                        if (sessionParts.Length == 2 && session is null)
                        {
                            // An unknown uid asks OnSessionOpenRequiredAsync to open a session: a
                            // non-OK result is written as it stands, and an OK result's session is
                            // registered with the server. A null result or null session falls
                            // through to the 401 below.
                            var registerSession = await OnSessionOpenRequiredAsync(tt, lnk, sessionParts[0], sessionParts[1]);

                            if (registerSession is not null)
                            {
                                if (registerSession.ResponseCode != HttpStatusCode.OK)
                                {
                                    registerSession.ConfigureResponse(lnk);
                                    return;
                                }

                                session = registerSession.Result;

                                if (session is not null)
                                {
                                    _HttpServer.SessionsManager.RegisterSession(session);
                                }
                            }
                        }

                        if (session != null)
                        {
                            (HttpStatusCode, RestApiError) sessionError = await session.CollectEnvironmentAsync(tt, lnk).ConfigureAwait(false);

                            if (sessionError.Item2 != null)
                            {
                                ConfigureResponse(lnk, sessionError.Item1, returnDataCoding, sessionError.Item2);
                                return;
                            }
                        }

                        // Short-circuit evaluation keeps this in range: the session is non-null
                        // only when the key had two parts, so sessionParts[1] is read only then. A
                        // wrong secret gives 401.
                        if ((session is null) || session.CheckIdentity(sessionParts[1]) is false)
                        {
                            ConfigureResponse(lnk, HttpStatusCode.Unauthorized, returnDataCoding, new RestApiError("Clé API non valide"));
                            return;
                        }
                    }
                    else
                    {
                        // Without any token the request simply continues without a session; an
                        // unknown token is rejected with 401, and a found one goes through the
                        // same environment check as key sessions.
                        string apiToken = sessionHeader?.StartsWith("@token@") == true ? sessionHeader.Substring("@token@".Length) : lnk.Request.Headers["x-api-token"];

                        if (apiToken != null)
                        {
                            session = _HttpServer.SessionsManager.FetchById(apiToken) as WebSession;

                            if (session is null)
                            {
                                ConfigureResponse(lnk, HttpStatusCode.Unauthorized, returnDataCoding, new RestApiError("Jeton non valide"));
                                return;
                            }
                            else
                            {
                                (HttpStatusCode, RestApiError) sessionError = await session.CollectEnvironmentAsync(tt, lnk).ConfigureAwait(false);

                                if (sessionError.Item2 != null)
                                {
                                    ConfigureResponse(lnk, sessionError.Item1, returnDataCoding, sessionError.Item2);
                                    return;
                                }
                            }
                        }
                    }

                    if (session != null)
                    {
                        using (tt.Doing("Attente ressource session"))
                        {
                            // Every session has one overall limiter, waited on with the resource's
                            // ConcurrentRequestsAccessTimeout; a timeout gives 503.
                            if (!await session._RequestsLimiter.WaitAsync(resource.Attr.ConcurrentRequestsAccessTimeout, tt.CancellationToken).ConfigureAwait(false))
                            {
                                _Logs.Warning("Une requête a du être abandonnée car toutes les ressources pour ce jeton sont utilisées ({0} {1})", resource.HttpMethod, resource.ApiName + "." + resource.Method.Name);
                                ConfigureResponse(lnk, HttpStatusCode.ServiceUnavailable, returnDataCoding, new RestApiError("Toutes les ressources du service sont actuellement utilisées et ce dernier est surchargé. Veuillez réessayer plus tard."));
                                requestConcurrentAccessLimiter = null;
                                return;
                            }
                            requestConcurrentAccessLimiter = session._RequestsLimiter;

                            if (resource.Attr.AllowedConcurrentRequestsByToken > 0)
                            {
                                // The per-token limiter is created lazily and keyed by ApiName,
                                // not by method. All resources of one API share it, and its size
                                // comes from the first resource that creates it.
                                SemaphoreSlim tokenLimiter = session._RequestsApiLimiter.GetOrAdd(resource.ApiName, (k) => new SemaphoreSlim(resource.Attr.AllowedConcurrentRequestsByToken));
                                if (!await tokenLimiter.WaitAsync(resource.Attr.ConcurrentRequestsAccessTimeout, tt.CancellationToken).ConfigureAwait(false))
                                {
                                    _Logs.Warning("Une requête a du être abandonnée car toutes les ressources pour ce jeton sont utilisées ({0} {1})", resource.HttpMethod, resource.ApiName + "." + resource.Method.Name);
                                    ConfigureResponse(lnk, HttpStatusCode.ServiceUnavailable, returnDataCoding, new RestApiError("Toutes les ressources du service sont actuellement utilisées et ce dernier est surchargé. Veuillez réessayer plus tard."));
                                    concurrentAccessLimiter = null;
                                    return;
                                }
                                concurrentAccessLimiter = tokenLimiter;
                            }
                        }
                    }

                    // Attaches the resolved session, possibly null, to the request before the
                    // access checks and parameter binding.
                    lnk.Request.ReinitSession(session);
                    // A session is required when rights are declared, when NeedSessionOptions is
                    // Yes, or when it is YesOrLocal and the link is not local; YesOrLocal from
                    // LocalIP4 or LocalIP6 lets anonymous calls through. The session must also
                    // list this API in GrantedApi.
                    if (resource.NeededRights != null || resource.NeedSessionOptions == NeedSessionOptions.Yes || (resource.NeedSessionOptions == NeedSessionOptions.YesOrLocal && lnk.Request.LinkType != LinkType.LocalIP4 && lnk.Request.LinkType != LinkType.LocalIP6))
                    {
                        if (session is null)
                        {
                            ConfigureResponse(lnk, HttpStatusCode.Unauthorized, returnDataCoding, new RestApiError("Vous devez vous identifier pour avoir accès à cette ressource."));
                            return;
                        }

                        if (session.GrantedApi?.Contains(resource.ApiName) != true)
                        {
                            ConfigureResponse(lnk, HttpStatusCode.Forbidden, returnDataCoding, new RestApiError(string.Format("Accès non autorisé à l'API {0}", resource.ApiName)));
                            return;
                        }
                    }

                    // Declared rights need a session whose Rights contain the declared rights set;
                    // an anonymous request or a session without Rights gets 403.
                    if (resource.NeededRights != null && !(session != null && session.Rights != null && session.Rights.Contains(resource.NeededRights)))
                    {
                        ConfigureResponse(lnk, HttpStatusCode.Forbidden, returnDataCoding, new RestApiError("Vous ne disposez pas des autorisations suffisantes pour accéder à cette ressource"));
                        return;
                    }

                    long maxBodySize = MAX_BODY_SIZE;

                    // A positive BodyMaxLength on the attribute replaces the default of 100 MiB in
                    // both directions, for example allowing more, or limiting a route to a few
                    // kilobytes.
                    if (resource.Attr.BodyMaxLength > 0)
                    {
                        maxBodySize = resource.Attr.BodyMaxLength;
                    }

                    // This serializer is shared by JSON bodies and by JSON-looking query or path
                    // values; DefaultValueHandling.Include keeps properties that hold default
                    // values.
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat;
                    serializer.DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Include;

                    int index = 0;
                    foreach (RestApiParamInfo p in resource.Params)
                    {
                        // Binding priority: async resolver, then sync resolver, then request data.
                        // Primitive types always come from the request. Resolved values are never
                        // disposed by the manager, but their CleanUpCallback runs in the finally
                        // block.
                        if (!p.ParamInfo.ParameterType.IsPrimitive && _ResolvePlugsArgsAsyncCallbacks.TryGetValue(p.ParamInfo.ParameterType, out ResolvePlugsArgsAsyncDelegate resolverAsync))
                        {
                            var argsResolver = new ResolvePlugsArgsArgs(lnk, tt, p.ParamInfo);
                            object value = await resolverAsync(argsResolver).ConfigureAwait(false);
                            parametersData[index] = value;
                            parametersNeedsDispose[index] = false;
                            cleanUps[index] = argsResolver.CleanUpCallback;
                        }
                        else if (!p.ParamInfo.ParameterType.IsPrimitive && _ResolvePlugsArgsCallbacks.TryGetValue(p.ParamInfo.ParameterType, out ResolvePlugsArgsDelegate resolver))
                        {
                            var argsResolver = new ResolvePlugsArgsArgs(lnk, tt, p.ParamInfo);
                            object value = resolver(argsResolver);
                            parametersData[index] = value;
                            parametersNeedsDispose[index] = false;
                            cleanUps[index] = argsResolver.CleanUpCallback;
                        }
                        else
                        {
                            // Values read from the request belong to the manager and are disposed
                            // after the call when IDisposable, which includes the request body
                            // stream handed to a Stream parameter.
                            parametersNeedsDispose[index] = true;

                            string[] pathParts = lnk.Request.URI.AbsolutePath.Split('/');

                            if (p.ParamLocation == RestApiParamInfo.ParameterLocation.Body)
                            {
                                // A string body is copied in 32 KiB chunks and the total is
                                // checked after each one. With a limit of 100000 bytes, the fourth
                                // chunk brings the total to 131072 and raises 413. The bytes are
                                // then decoded by StreamReader with its default UTF-8 and BOM
                                // detection.
                                if (p.ParamInfo.ParameterType == typeof(string))
                                {
                                    using (var ms = new MemoryStream())
                                    {
                                        byte[] buffer = new byte[1 << 15]; // 32k
                                        int r = 0;
                                        long actualLength = 0;
                                        while ((r = await lnk.Request.RequestBodyStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                                        {
                                            await ms.WriteAsync(buffer, 0, r);
                                            actualLength += r;

                                            if (actualLength > maxBodySize)
                                            {
                                                throw new HttpErrorException(HttpStatusCode.RequestEntityTooLarge, "La taille des données soumises dépasse la capacité du serveur");
                                            }
                                        }
                                        ms.Seek(0, SeekOrigin.Begin);
                                        using (StreamReader reader = new StreamReader(ms))
                                        {
                                            parametersData[index] = reader.ReadToEnd();
                                        }
                                    }

                                    // Debug output truncates the body to 4096 characters with an
                                    // ellipsis so that large payloads do not flood the log.
                                    if (tt.Logs?.DebugMode ?? false)
                                        tt.Logs.Debug("API STR body args : {0} = {1}", p.ParamInfo.Name, (parametersData[index] as string)?.Trunc(4096, '…') ?? "(null)");
                                }
                                else if (typeof(Stream).IsAssignableFrom(p.ParamInfo.ParameterType))
                                {
                                    // The raw, unread body is handed over as it is, so neither the
                                    // size limit nor any buffering applies to Stream parameters.
                                    parametersData[index] = lnk.Request.RequestBodyStream;
                                }
                                else
                                {
                                    // Object bodies are buffered in 96 KiB chunks under the same
                                    // size limit before being deserialized, so the whole body is
                                    // in memory at once.
                                    using (var ms = new MemoryStream())
                                    {
                                        byte[] buffer = new byte[1024 * 32 * 3]; // 96k
                                        int r = 0;
                                        long actualLength = 0;
                                        while ((r = await lnk.Request.RequestBodyStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                                        {
                                            await ms.WriteAsync(buffer, 0, r);
                                            actualLength += r;

                                            if (actualLength > maxBodySize)
                                            {
                                                throw new HttpErrorException(HttpStatusCode.RequestEntityTooLarge, "La taille des données soumises dépasse la capacité du serveur");
                                            }
                                        }
                                        ms.Seek(0, SeekOrigin.Begin);

                                        if (tt.Logs?.DebugMode ?? false)
                                        {
                                            StringBuilder str = new StringBuilder();
                                            // leaveOpen is true so that disposing this reader
                                            // keeps the buffer usable; it is rewound afterwards
                                            // for the real deserialization.
                                            using (StreamReader reader = new StreamReader(ms, Encoding.UTF8, true, 4096, true))
                                            {
                                                while (!reader.EndOfStream && str.Length < 5000)
                                                {
                                                    str.Append(reader.ReadLine() + "\n");
                                                }

                                                tt.Logs.Debug("API JSON body args : {0} = {1}", p.ParamInfo.Name, str.ToString().Trunc(4096, '…') ?? "(null)");
                                            }
                                            ms.Seek(0, SeekOrigin.Begin);
                                        }

                                        // The Content-Type prefix is compared in lower case, so
                                        // "Application/XML" also selects XML; anything else,
                                        // including a missing subtype, is parsed as JSON.
                                        if (lnk.Request.ContentType.ToLower().StartsWith("application/xml"))
                                        {
                                            XmlSerializer bodyDeserializer = new XmlSerializer(p.ParamInfo.ParameterType);
                                            // DTDs are rejected and no resolver is set, so the
                                            // document cannot pull in external entities or
                                            // declarations.
                                            using (XmlReader xmlReader = XmlReader.Create(ms, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                                            {
                                                parametersData[index] = bodyDeserializer.Deserialize(xmlReader);
                                            }
                                        }
                                        else
                                        {
                                            using (StreamReader reader = new StreamReader(ms))
                                            {
                                                using (var jsonReader = new JsonTextReader(reader))
                                                {
                                                    parametersData[index] = serializer.Deserialize(jsonReader, p.ParamInfo.ParameterType);
                                                }
                                            }
                                        }
                                    }
                                }

                                // Nullable types are not the same as their underlying type, so
                                // "int? x = 5" fails the equality check. A required parameter
                                // reports DBNull.Value as its DefaultValue, whose type never
                                // matches, so it raises "missing". An optional reference parameter
                                // defaulting to null receives null, and "int x = 5" receives 5.
                                if (parametersData[index] is null)
                                {
                                    if (p.ParamInfo.DefaultValue is null || p.ParamInfo.DefaultValue.GetType() == p.ParamInfo.ParameterType)
                                    {
                                        parametersData[index] = p.ParamInfo.DefaultValue;
                                    }
                                    else
                                    {
                                        // LException is not an HttpErrorException, so the catch
                                        // below answers a missing parameter with 500.
                                        throw new LException("paramètre '{0}' manquant", p.ParamInfo.Name);
                                    }
                                }
                            }
                            else
                            {
                                string value = null;

                                switch (p.ParamLocation)
                                {
                                    case RestApiParamInfo.ParameterLocation.Query:
                                        // Query values are looked up by the C# parameter name, so
                                        // renaming a parameter changes the public query key.
                                        value = lnk.Request.QueryData[p.ParamInfo.Name];

                                        if (tt.Logs?.DebugMode ?? false)
                                            tt.Logs.Debug("API JSON query args : {0} = {1}", p.ParamInfo.Name, value?.Trunc(4096, '…') ?? "(null)");

                                        break;
                                    case RestApiParamInfo.ParameterLocation.Path:
                                        // Each route part up to and including the placeholder
                                        // increments PathIndex, four times for
                                        // "api/Core/User/{id}". The request path
                                        // "/api/Core/User/42" splits with a leading empty element
                                        // from its first slash, so "42" sits at position four. The
                                        // value is URL-decoded.
                                        value = System.Web.HttpUtility.UrlDecode(pathParts[p.PathIndex]);

                                        if (tt.Logs?.DebugMode ?? false)
                                            tt.Logs.Debug("API JSON path args : {0} = {1}", p.ParamInfo.Name, value?.Trunc(4096, '…') ?? "(null)");

                                        break;
                                }

                                // The literal "NaN" is treated like an absent value, so the
                                // parameter falls back to its default or is reported missing.
                                if (value != null && value != "NaN")
                                {
                                    // Conversion order: strings are used as they are, then a
                                    // TypeConverter that accepts strings, then XML when the text
                                    // starts with "<?xml", otherwise JSON. For example,
                                    // "?levelMin=10" goes through the Int32 converter to 10.
                                    if (p.ParamInfo.ParameterType == typeof(string))
                                    {
                                        parametersData[index] = value;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            TypeConverter converter = p.ParamConverter;
                                            if (converter != null)
                                            {
                                                parametersData[index] = converter.ConvertFromString(value);
                                            }
                                            else
                                            {
                                                using (StringReader reader = new StringReader(value))
                                                {
                                                    if (value.StartsWith("<?xml"))
                                                    {
                                                        XmlSerializer serializer2 = new XmlSerializer(p.ParamInfo.ParameterType);

                                                        using (XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                                                        {
                                                            parametersData[index] = serializer2.Deserialize(xmlReader);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        using (JsonTextReader jsonReader = new JsonTextReader(reader))
                                                        {
                                                            parametersData[index] = serializer.Deserialize(jsonReader, p.ParamInfo.ParameterType);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // Any conversion failure is wrapped with the value,
                                            // parameter name and expected type, and the catch
                                            // answers it with 500.
                                            throw new LException(e, "{0} n'est pas une valeur correcte pour le paramètre {1}, le type attendu est {2}", value, p.ParamInfo.Name, p.ParamInfo.ParameterType.Name);
                                        }
                                    }
                                }
                                else
                                {
                                    // Same default rule as for a null body: a matching default or
                                    // null is used, and anything else reports the parameter as
                                    // missing.
                                    if (p.ParamInfo.DefaultValue is null || p.ParamInfo.DefaultValue.GetType() == p.ParamInfo.ParameterType)
                                    {
                                        parametersData[index] = p.ParamInfo.DefaultValue;
                                    }
                                    else
                                    {
                                        throw new LException("paramètre '{0}' manquant", p.ParamInfo.Name);
                                    }
                                }
                            }
                        }

                        // Whatever the session options say, a method taking a WebSession parameter
                        // cannot run when that parameter binds to null; it gets 403 instead.
                        if (parametersData[index] is null && typeof(WebSession).IsAssignableFrom(p.ParamInfo.ParameterType))
                        {
                            ConfigureResponse(lnk, HttpStatusCode.Forbidden, returnDataCoding, new RestApiError("Vous ne disposez pas des autorisations suffisantes pour accéder à cette ressource"));
                            return;
                        }

                        index++;
                    }

                    // The response type is set before the call so that the method may still change
                    // it; stream results are later sent with whatever ContentType is current.
                    lnk.ContentType = resource.ResponseContentType;

                    // Usage is counted per declaring type and method name, once per call that
                    // passed binding, whether or not the call then fails.
                    MetricsManager.App.AddUsage($"api_{resource.Method.DeclaringType.FullName}.{resource.Method.Name}");

                    Type returnType = resource.Method.ReturnType;
                    // Four shapes are handled. For Task and void the method writes its own
                    // response, or leaves the default. Task<T> is awaited and its value read
                    // through AsyncResultGetter. Any other type is the result itself.
                    if (returnType == typeof(Task) || returnType == typeof(void))
                    {
                        if (returnType == typeof(Task))
                        {
                            // Exceptions inside an async method surface from the await as they
                            // are, while synchronous ones arrive wrapped in
                            // TargetInvocationException; the catch below handles both.
                            await ((Task)resource.Method.Invoke(resource.ApiInstance, parametersData));
                        }
                        else
                        {
                            resource.Method.Invoke(resource.ApiInstance, parametersData);
                        }
                    }
                    else
                    {
                        object result = null;
                        if (returnType.BaseType == typeof(Task))
                        {
                            Task t = (Task)resource.Method.Invoke(resource.ApiInstance, parametersData);
                            await t;
                            result = resource.AsyncResultGetter.GetValue(t);
                        }
                        else
                        {
                            result = resource.Method.Invoke(resource.ApiInstance, parametersData);
                        }
                        // A result implementing IRestApiResult writes its own status and body and
                        // skips serialization entirely.
                        IRestApiResult customResultResponse = result as IRestApiResult;

                        if (customResultResponse != null)
                        {
                            // handle specifically
                            customResultResponse.ConfigureResponse(lnk);
                            return;
                        }

                        Stream stream = result as Stream;

                        if (stream != null)
                        {
                            // A returned stream is sent with the current ContentType and
                            // ResponseCode, both of which the method may have set during the call.
                            lnk.ConfigureResponseStream(stream, lnk.ContentType, lnk.ResponseCode);
                        }
                        else
                        {
                            // Other results are serialized with the ResponseCode the method left
                            // on the response, so a method can change the status while still
                            // returning a value.
                            ConfigureResponse(lnk, lnk.ResponseCode, returnDataCoding, result);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // One level of reflection wrapping is removed for the error message, while the
                    // innermost exception decides the status. An HttpErrorException gives its code
                    // and, when flagged as APIError, is not logged; FileNotFoundException gives
                    // 404; anything else gives 500.
                    if (ex is TargetInvocationException && ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                    }

                    var driller = ex;
                    while (driller.InnerException != null)
                    {
                        driller = driller.InnerException;
                    }

                    var errEx = driller as HttpErrorException;

                    if (errEx is null || (errEx is not null && !errEx.APIError))
                    {
                        lnk.Request.Logs.Log(LogLevel.WARN, "Erreur à l'exécution de l'API {0}", ex, lnk.Request.URI.AbsolutePath);
                    }

                    HttpStatusCode status = HttpStatusCode.InternalServerError;

                    if (errEx != null)
                    {
                        status = errEx.ErrorCode;
                    }
                    else if (driller is FileNotFoundException)
                    {
                        status = HttpStatusCode.NotFound;
                    }

                    ConfigureResponse(lnk, status, returnDataCoding, new RestApiError(ex));
                }
                finally
                {
                    // Semaphores are released in the reverse order they were taken; each variable
                    // is null unless its WaitAsync succeeded.
                    concurrentAccessLimiter?.Release();
                    requestConcurrentAccessLimiter?.Release();
                    apiRequestLimiter?.Release();
                    List<Exception> innerExceptions = null;
                    int i = 0;
                    // Disposal and cleanup are attempted for every parameter slot, including slots
                    // still null after an early return. Failures are collected and rethrown
                    // together as one flattened AggregateException after the loop.
                    foreach (var par in parametersData)
                    {
                        try
                        {
                            if (parametersNeedsDispose[i])
                            {
                                (par as IDisposable)?.Dispose();
                            }

                            cleanUps[i]?.Invoke();
                            i++;
                        }
                        catch (Exception ex)
                        {
                            if (innerExceptions is null)
                            {
                                innerExceptions = new List<Exception>();
                            }
                            innerExceptions.Add(ex);
                        }
                    }

                    if (innerExceptions != null)
                        throw new AggregateException(innerExceptions).Flatten();
                }
            }
        }

        /// <summary>
        /// Traduire le nom de la méthode en action HTTP (GET PUT DELETE POST)
        /// </summary>
        /// <param name="methodInfo">La méthode C# à introspecter</param>
        /// <returns>Le type d'action : GET PUT DELETE POST</returns>
        public static string GuessActionFromMethodName(MethodInfo methodInfo)
        {
            // The verb is the name up to the first upper-case letter after the first character,
            // compared case-insensitively: "GetUserRights" gives "Get", hence GET, and "PostAsync"
            // gives "Post". A prefix such as "Fetch" throws NotSupportedException.
            int i = 1;
            while (i < methodInfo.Name.Length && !char.IsUpper(methodInfo.Name[i]))
            {
                i++;
            }

            string name = methodInfo.Name.Substring(0, i);
            switch (name.ToLower())
            {
                case "get":
                    return HttpServer.METHOD_GET;
                case "put":
                    return HttpServer.METHOD_PUT;
                case "post":
                    return HttpServer.METHOD_POST;
                case "delete":
                    return HttpServer.METHOD_DELETE;
                case "patch":
                    return HttpServer.METHOD_PATCH;
                default:
                    throw new NotSupportedException(string.Format("Méthode HTTP {0} inconnu, renommez la méthode {1}.{2}", name, methodInfo.DeclaringType.FullName, methodInfo.Name));
            }
        }

        private RestApiResource CreateResourceFromMethod(string apiName, string apiPath, MethodInfo method, object apiInstance, NeedSessionOptions? entireApiNeedSessionOptions, RestApiAttribute attr = null)
        {
            if (attr is null)
            {
                attr = method.GetCustomAttribute<RestApiAttribute>();
                if (attr is null)
                {
                    throw new Exception("Vous devez indiquer la définition de la méthode !");
                }
            }

            // Each RestApiRightAttribute with non-null rights adds one row to the jagged array;
            // with none, the list stays null and no rights check or forced session applies.
            List<CSTRights[]> neededRights = null;
            IEnumerable<RestApiRightAttribute> neededRightsAttr = method.GetCustomAttributes<RestApiRightAttribute>();
            foreach (var r in neededRightsAttr)
            {
                if (r._Rights != null)
                {
                    if (neededRights is null)
                    {
                        neededRights = new List<CSTRights[]>();
                    }
                    neededRights.Add(r._Rights);
                }
            }

            string action = GuessActionFromMethodName(method);
            // Strips as many leading characters as the verb string is long.
            string funcName = method.Name.Substring(action.Length);

            // "Async" is trimmed only for Task-returning methods, so "UserAsync" becomes "User"
            // there, while a synchronous method named GetDataAsync keeps the route "DataAsync".
            if (funcName.EndsWith("Async"))
            {
                if (method.ReturnType == typeof(Task) || method.ReturnType.BaseType == typeof(Task))
                {
                    funcName = funcName.Substring(0, funcName.Length - 5);
                }
            }

            // An explicit Route replaces the derived name. Example: apiPath "api/Core/Users" and
            // GetRights without Route gives "api/Core/Users/Rights"; with an empty apiPath, no
            // separator is added.
            string fullPath = apiPath + (apiPath == "" ? "" : "/") + (attr.Route != null ? attr.Route : funcName);
            string[] parts = fullPath.Split('/');

            List<RestApiParamInfo> parameters = new List<RestApiParamInfo>();
            foreach (ParameterInfo p in method.GetParameters())
            {
                RestApiParamInfo restApiParamInfo = new RestApiParamInfo(p);

                // The converter is kept only if it can read strings; otherwise it is cleared so
                // that binding falls back to JSON or XML text.
                if (p.ParameterType != typeof(string))
                {
                    restApiParamInfo.ParamConverter = TypeDescriptor.GetConverter(p.ParameterType);
                    if (!restApiParamInfo.ParamConverter.CanConvertFrom(typeof(string)))
                    {
                        restApiParamInfo.ParamConverter = null;
                    }
                }

                // Parameters default to the query; a "/{name}" placeholder in the route moves one
                // to the path, and only without a placeholder can RestApiParamAttribute move it to
                // the body.
                restApiParamInfo.ParamLocation = RestApiParamInfo.ParameterLocation.Query;

                string parameterPathOrQuery = "{" + p.Name + "}";

                if (fullPath.Contains("/" + parameterPathOrQuery))
                {
                    restApiParamInfo.ParamLocation = RestApiParamInfo.ParameterLocation.Path;
                    foreach (string part in parts)
                    {
                        restApiParamInfo.PathIndex++;
                        if (part == parameterPathOrQuery)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    RestApiParamAttribute customParameterSettings = p.GetCustomAttribute<RestApiParamAttribute>();

                    if (customParameterSettings != null && customParameterSettings.Location == ParamLocation.Body)
                    {
                        restApiParamInfo.ParamLocation = RestApiParamInfo.ParameterLocation.Body;
                    }
                }

                parameters.Add(restApiParamInfo);
            }

            // A method-level attribute overrides the class-level option. When neither exists, any
            // parameter whose type derives from HttpSession forces a session; otherwise the enum's
            // default value is stored.
            NeedSessionOptions? actualNeedSessionOptions = method.GetCustomAttribute<RestApiNeedSessionAttribute>()?.Options ?? entireApiNeedSessionOptions;

            if (actualNeedSessionOptions is null)
            {
                foreach (var p in parameters)
                {
                    // a argument is web session, then it potentially needs a session
                    if (p.ParamInfo.ParameterType.IsSubclassOf(typeof(HttpSession)))
                    {
                        actualNeedSessionOptions = NeedSessionOptions.Yes;
                    }
                }
            }

            // The response content type defaults to application/octet-stream, and the collected
            // rights become an array, or stay null when no rights were declared.
            return new RestApiResource(apiName, fullPath, action, method, attr.ContentType ?? "application/octet-stream", apiInstance, attr, actualNeedSessionOptions.GetValueOrDefault(), neededRights?.ToArray(), parameters.ToArray());
        }
    }
}
