namespace WebServiceCore.RestApi
{
    using System;

    /// <summary>
    /// Désigne une méthode d'API REST. Le nom de la méthode commence par l'action HTTP (Get, Post, Put, Delete, Patch)
    /// suivie du nom de la ressource, sauf si la route est donnée.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class RestApiAttribute : Attribute
    {
        /// <summary>
        /// Route de la ressource (relative au chemin de l'API), le nom de la méthode sans l'action si elle n'est pas
        /// donnée ; « {nom} » désigne un paramètre lu dans le chemin
        /// </summary>
        public string Route { get; set; }

        /// <summary>
        /// Type du contenu d'une réponse produite par la méthode elle-même (flux, résultat vide)
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// Nombre de requêtes simultanées sur cette ressource, tous appelants confondus (0 : sans limite)
        /// </summary>
        public int AllowedConcurrentRequests { get; set; }

        /// <summary>
        /// Nombre de requêtes simultanées d'une même session sur cette API (0 : sans limite)
        /// </summary>
        public int AllowedConcurrentRequestsByToken { get; set; }

        /// <summary>
        /// Délai d'attente d'une place libre pour la session, en millisecondes
        /// </summary>
        public int ConcurrentRequestsAccessTimeout { get; set; } = RestAPIManager.MAX_REQUEST_RESOURCE_TIME;

        /// <summary>
        /// Taille maximale du corps de la requête (0 : <see cref="RestAPIManager.MAX_BODY_SIZE"/>)
        /// </summary>
        public long BodyMaxLength { get; set; }

        /// <summary>
        /// La ressource répond même quand le service est désactivé (<see cref="RestAPIManager.IsServiceEnabled"/>)
        /// </summary>
        public bool AlwaysAvailable { get; set; }

        /// <summary>
        /// Désigner une méthode d'API REST
        /// </summary>
        /// <param name="route">route de la ressource, le nom de la méthode sans l'action si elle n'est pas donnée</param>
        public RestApiAttribute(string route = null)
        {
            Route = route;
        }
    }
}
