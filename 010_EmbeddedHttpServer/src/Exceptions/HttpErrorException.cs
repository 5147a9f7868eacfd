namespace EmbeddedHttpServer.Exceptions
{
    using System;
    using System.Net;

    /// <summary>
    /// Erreur qui se traduit par une réponse HTTP avec le code indiqué
    /// </summary>
    public class HttpErrorException : Exception
    {
        /// <summary>
        /// Code de la réponse HTTP
        /// </summary>
        public HttpStatusCode ErrorCode { get; private set; }

        /// <summary>
        /// Vrai si l'erreur est une réponse normale d'une API (elle n'est pas journalisée comme un incident)
        /// </summary>
        public bool APIError { get; private set; }

        /// <summary>
        /// Construire une erreur HTTP
        /// </summary>
        /// <param name="errorCode">code de la réponse HTTP</param>
        /// <param name="message">message d'erreur, la description du code s'il n'est pas donné</param>
        /// <param name="apiError">vrai si l'erreur est une réponse normale d'une API</param>
        public HttpErrorException(HttpStatusCode errorCode, string message = null, bool apiError = false)
            : base(message ?? errorCode.ToString())
        {
            ErrorCode = errorCode;
            APIError = apiError;
        }
    }
}
