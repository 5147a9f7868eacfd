namespace WebServiceCore.RestApi
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using EmbeddedHttpServer.Core;
    using EmbeddedHttpServer.Utils;
    using IOLicence;
    using logger;
    using TemplateObjet;

    /// <summary>
    /// Session des services web : identité, droits, API accordées, données associées, et limites de requêtes
    /// simultanées.
    /// </summary>
    public class WebSession : HttpSession
    {
        /// <summary>
        /// Nombre de requêtes simultanées d'une session, toutes API confondues
        /// </summary>
        public const int MAX_CONCURRENT_REQUESTS = RestAPIManager.MAX_REQUEST_BY_REQUESTER;

        private static int _LastLocalSessionNumber;

        private readonly ConcurrentDictionary<string, object> _Data = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// API accordées à la session (noms d'API), null si aucune
        /// </summary>
        protected ICollection<string> _GrantedApi;

        /// <summary>
        /// Droits de la session, null si aucun
        /// </summary>
        protected Rights _Rights;

        /// <summary>
        /// Limite les requêtes simultanées de la session
        /// </summary>
        internal readonly SemaphoreSlim _RequestsLimiter = new SemaphoreSlim(MAX_CONCURRENT_REQUESTS);

        /// <summary>
        /// Limites des requêtes simultanées de la session par API
        /// </summary>
        internal readonly ConcurrentDictionary<string, SemaphoreSlim> _RequestsApiLimiter = new ConcurrentDictionary<string, SemaphoreSlim>();

        /// <summary>
        /// Numéro de la session dans ce processus (à partir de 1)
        /// </summary>
        public int LocalSessionNumber { get; private set; }

        /// <summary>
        /// Nom de la session, pour les journaux et l'état des connexions
        /// </summary>
        public string SessionName { get; set; }

        /// <summary>
        /// API accordées à la session
        /// </summary>
        public ICollection<string> GrantedApi => _GrantedApi;

        /// <summary>
        /// Droits de la session
        /// </summary>
        public Rights Rights => _Rights;

        /// <summary>
        /// Construire une session
        /// </summary>
        /// <param name="epId">identifiant de la session, un GUID s'il n'est pas donné</param>
        /// <param name="maxIdleTime">durée d'inactivité avant expiration</param>
        public WebSession(string epId = null, TimeSpan? maxIdleTime = null) : base(epId, maxIdleTime)
        {
            LocalSessionNumber = Interlocked.Increment(ref _LastLocalSessionNumber);
            SessionName = "#" + LocalSessionNumber;
        }

        /// <summary>
        /// Renomme la session
        /// </summary>
        public void Rename(string sessionName)
        {
            SessionName = sessionName;
        }

        /// <summary>
        /// Associe une donnée à la session (null la retire)
        /// </summary>
        public void SetData(string key, object value)
        {
            if (value == null)
            {
                _Data.TryRemove(key, out _);
            }
            else
            {
                _Data[key] = value;
            }
        }

        /// <summary>
        /// Donnée associée à la session, null si aucune
        /// </summary>
        public object GetData(string key)
        {
            return _Data.TryGetValue(key, out object value) ? value : null;
        }

        /// <summary>
        /// Vérifie le secret présenté avec l'identifiant de la session (clé d'API) ; aucun ne convient par défaut
        /// </summary>
        public virtual bool CheckIdentity(string secret)
        {
            return false;
        }

        /// <summary>
        /// Met à jour l'environnement de la session avant l'exécution d'une requête (droits...) ; un code d'erreur
        /// avec une <see cref="RestApiError"/> refuse la requête. Par défaut, rien à faire.
        /// </summary>
        public virtual Task<(HttpStatusCode code, RestApiError err)> CollectEnvironmentAsync(ProgressTraitment tt, HttpResponse response)
        {
            return Task.FromResult<(HttpStatusCode, RestApiError)>((HttpStatusCode.OK, null));
        }

        public override string ToString()
        {
            return SessionName;
        }
    }
}
