namespace WebServiceCore.RestApi
{
    using System.Net;
    using EmbeddedHttpServer.Core;

    /// <summary>
    /// Résultat d'une méthode d'API REST qui fixe lui-même la réponse HTTP (code, contenu)
    /// </summary>
    public interface IRestApiResult
    {
        /// <summary>
        /// Code de la réponse
        /// </summary>
        HttpStatusCode ResponseCode { get; }

        /// <summary>
        /// Configure la réponse HTTP avec ce résultat
        /// </summary>
        void ConfigureResponse(HttpResponse response);
    }
}
