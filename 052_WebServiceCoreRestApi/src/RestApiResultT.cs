namespace WebServiceCore.RestApi
{
    using System.Net;
    using EmbeddedHttpServer.Core;

    /// <summary>
    /// Résultat d'API REST portant des données, ou une erreur
    /// </summary>
    /// <typeparam name="T">type des données</typeparam>
    public class RestApiResult<T> : IRestApiResult
    {
        /// <summary>
        /// Code de la réponse
        /// </summary>
        public HttpStatusCode ResponseCode { get; private set; }

        /// <summary>
        /// Les données
        /// </summary>
        public T Result { get; private set; }

        /// <summary>
        /// Message d'erreur, null si aucun
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Construire un résultat portant des données
        /// </summary>
        public RestApiResult(T result, HttpStatusCode responseCode = HttpStatusCode.OK)
        {
            Result = result;
            ResponseCode = responseCode;
        }

        private RestApiResult(HttpStatusCode responseCode, string message)
        {
            ResponseCode = responseCode;
            Message = message;
        }

        /// <summary>
        /// Des données font un résultat 200
        /// </summary>
        public static implicit operator RestApiResult<T>(T result)
        {
            return new RestApiResult<T>(result);
        }

        /// <summary>
        /// Un résultat sans données garde son code et son message
        /// </summary>
        public static implicit operator RestApiResult<T>(RestApiResult result)
        {
            return result == null ? null : new RestApiResult<T>(result.ResponseCode, result.Message);
        }

        /// <summary>
        /// Configure la réponse : les données dans le format demandé, ou l'erreur comme <see cref="RestApiResult"/>
        /// </summary>
        public void ConfigureResponse(HttpResponse response)
        {
            if (Message != null || ((int)ResponseCode >= 400 && Result == null))
            {
                new RestApiResult(ResponseCode, Message).ConfigureResponse(response);
                return;
            }
            RestApiSerializer.Write(response, ResponseCode, RestApiSerializer.GetCoding(response.Request), Result);
        }
    }
}
