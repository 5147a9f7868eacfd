namespace WebServiceCore.API
{
    using System;
    using System.Collections.Concurrent;
    using System.Reflection;
    using System.Threading.Tasks;
    using EmbeddedHttpServer;
    using EmbeddedHttpServer.Core;
    using RepGestionBase;
    using TemplateObjet;

    /// <summary>
    /// Base des contrôleurs d'API : les paramètres des méthodes d'API dont le type a un résolveur d'injection
    /// reçoivent la valeur qu'il produit pour chaque requête (daemon, contexte, session...), les autres sont lus dans
    /// la requête.
    /// </summary>
    public abstract class APIManager
    {
        /// <summary>
        /// Ce qu'un résolveur d'injection connaît de la requête
        /// </summary>
        public class ResolvePlugsArgsArgs
        {
            /// <summary>
            /// Appelé après l'exécution de la méthode d'API
            /// </summary>
            public delegate void CleanUpArgHandler();

            /// <summary>
            /// La réponse en cours (et par elle la requête)
            /// </summary>
            public HttpResponse HttpResponse { get; private set; }

            /// <summary>
            /// Le serveur qui a reçu la requête
            /// </summary>
            public HttpServer HttpServer => HttpResponse.Request.HttpServer;

            /// <summary>
            /// Le traitement de la requête
            /// </summary>
            public ProgressTraitment Traitment { get; private set; }

            /// <summary>
            /// Le paramètre à résoudre
            /// </summary>
            public ParameterInfo Parameter { get; private set; }

            /// <summary>
            /// Ce qu'il faut faire après l'exécution de la méthode d'API, null si rien
            /// </summary>
            public CleanUpArgHandler CleanUpCallback { get; private set; }

            public ResolvePlugsArgsArgs(HttpResponse httpResponse, ProgressTraitment traitment, ParameterInfo parameter)
            {
                HttpResponse = httpResponse;
                Traitment = traitment;
                Parameter = parameter;
            }

            /// <summary>
            /// Libère l'objet après l'exécution de la méthode d'API
            /// </summary>
            public void DisposeAfterUse(IDisposable disposable)
            {
                CleanUpCallback += () => disposable.Dispose();
            }
        }

        /// <summary>
        /// Demande de l'instance qui porte les méthodes d'une API
        /// </summary>
        public class ResolvePlugsInstanceEventArgs : EventArgs
        {
            /// <summary>
            /// Le serveur HTTP
            /// </summary>
            public HttpServer HttpServer { get; private set; }

            /// <summary>
            /// Le type de l'API
            /// </summary>
            public Type ApiType { get; private set; }

            /// <summary>
            /// L'instance à utiliser ; si elle reste nulle, le contrôleur crée l'instance lui-même
            /// </summary>
            public object InstanceResolved { get; set; }

            public ResolvePlugsInstanceEventArgs(HttpServer httpServer, Type apiType)
            {
                HttpServer = httpServer;
                ApiType = apiType;
            }
        }

        /// <summary>
        /// Résolveur d'injection
        /// </summary>
        public delegate object ResolvePlugsArgsDelegate(ResolvePlugsArgsArgs args);

        /// <summary>
        /// Résolveur d'injection asynchrone
        /// </summary>
        public delegate Task<object> ResolvePlugsArgsAsyncDelegate(ResolvePlugsArgsArgs args);

        /// <summary>
        /// Résolveurs d'injection par type de paramètre
        /// </summary>
        protected readonly ConcurrentDictionary<Type, ResolvePlugsArgsDelegate> _ResolvePlugsArgsCallbacks = new ConcurrentDictionary<Type, ResolvePlugsArgsDelegate>();

        /// <summary>
        /// Résolveurs d'injection asynchrones par type de paramètre (ils passent avant les autres)
        /// </summary>
        protected readonly ConcurrentDictionary<Type, ResolvePlugsArgsAsyncDelegate> _ResolvePlugsArgsAsyncCallbacks = new ConcurrentDictionary<Type, ResolvePlugsArgsAsyncDelegate>();

        /// <summary>
        /// Le service qui héberge les API
        /// </summary>
        public ReplicationDaemon Service { get; private set; }

        /// <summary>
        /// Demande de l'instance qui porte les méthodes d'une API
        /// </summary>
        public event EventHandler<ResolvePlugsInstanceEventArgs> ResolvePlugsInstance;

        protected APIManager(ReplicationDaemon service)
        {
            Service = service;
        }

        /// <summary>
        /// Déclenche <see cref="ResolvePlugsInstance"/>
        /// </summary>
        protected virtual void OnResolvePlugsInstance(ResolvePlugsInstanceEventArgs args)
        {
            ResolvePlugsInstance?.Invoke(this, args);
        }

        /// <summary>
        /// Les paramètres de type <typeparamref name="T"/> reçoivent la valeur produite par le résolveur
        /// </summary>
        /// <param name="resolver">le résolveur</param>
        /// <param name="applyToBaseTypes">vrai pour que les paramètres d'un type parent de <typeparamref name="T"/>
        /// (hors object) reçoivent aussi cette valeur</param>
        public void SetInjectionResolver<T>(Func<ResolvePlugsArgsArgs, T> resolver, bool applyToBaseTypes = false)
        {
            foreach (Type type in TypesFor(typeof(T), applyToBaseTypes))
            {
                _ResolvePlugsArgsCallbacks[type] = args => resolver(args);
            }
        }

        /// <summary>
        /// Les paramètres de type <typeparamref name="T"/> reçoivent la valeur produite par le résolveur asynchrone
        /// </summary>
        /// <param name="resolver">le résolveur</param>
        /// <param name="applyToBaseTypes">vrai pour que les paramètres d'un type parent de <typeparamref name="T"/>
        /// (hors object) reçoivent aussi cette valeur</param>
        public void SetAsyncInjectionResolver<T>(Func<ResolvePlugsArgsArgs, Task<T>> resolver, bool applyToBaseTypes = false)
        {
            foreach (Type type in TypesFor(typeof(T), applyToBaseTypes))
            {
                _ResolvePlugsArgsAsyncCallbacks[type] = async args => await resolver(args).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Les paramètres du type de l'instance reçoivent toujours cette instance
        /// </summary>
        public void SetInjectionSingleton(object instance)
        {
            _ResolvePlugsArgsCallbacks[instance.GetType()] = args => instance;
        }

        /// <summary>
        /// Vrai si les paramètres de ce type sont injectés plutôt que lus dans la requête
        /// </summary>
        public bool IsInjected(Type type)
        {
            return !type.IsPrimitive && (_ResolvePlugsArgsAsyncCallbacks.ContainsKey(type) || _ResolvePlugsArgsCallbacks.ContainsKey(type));
        }

        private static System.Collections.Generic.IEnumerable<Type> TypesFor(Type type, bool applyToBaseTypes)
        {
            for (Type t = type; t != null && t != typeof(object); t = applyToBaseTypes ? t.BaseType : null)
            {
                yield return t;
            }
        }
    }
}
