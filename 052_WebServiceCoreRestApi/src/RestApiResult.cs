namespace WebServiceCore.RestApi
{
    using System.Net;
    using EmbeddedHttpServer.Core;

    /// <summary>
    /// Résultat d'API REST sans données : un code de réponse, et un message d'erreur éventuel
    /// </summary>
    public class RestApiResult : IRestApiResult
    {
        /// <summary>
        /// Code de la réponse
        /// </summary>
        public HttpStatusCode ResponseCode { get; private set; }

        /// <summary>
        /// Message d'erreur, null si aucun
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Construire un résultat
        /// </summary>
        /// <param name="responseCode">code de la réponse</param>
        /// <param name="message">message d'erreur</param>
        public RestApiResult(HttpStatusCode responseCode, string message = null)
        {
            ResponseCode = responseCode;
            Message = message;
        }

        /// <summary>
        /// Configure la réponse : le code seul pour un succès sans message, sinon une <see cref="RestApiError"/> avec
        /// le message (ou la description du code)
        /// </summary>
        public void ConfigureResponse(HttpResponse response)
        {
            if ((int)ResponseCode < 400 && Message == null)
            {
                response.ConfigureResponse(ResponseCode);
                return;
            }
            RestApiSerializer.Write(response, ResponseCode, RestApiSerializer.GetCoding(response.Request), new RestApiError(Message ?? ResponseCode.ToString()));
        }
    }
}
