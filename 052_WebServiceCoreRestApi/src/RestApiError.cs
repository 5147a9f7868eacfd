namespace WebServiceCore.RestApi
{
    using System;

    /// <summary>
    /// Erreur renvoyée par une API REST. Les champs sont ceux que lit le client (TemplateObjet.API.RestApiError).
    /// </summary>
    public class RestApiError
    {
        /// <summary>
        /// Code d'erreur (0 si aucun)
        /// </summary>
        public int Error;

        /// <summary>
        /// Codes d'erreur détaillés, null si aucun
        /// </summary>
        public int[] ErrorCodes;

        /// <summary>
        /// Type de l'erreur d'origine
        /// </summary>
        public string Module;

        /// <summary>
        /// Non renseignée : la pile d'appels du service n'est pas transmise
        /// </summary>
        public string StackTrace = "";

        /// <summary>
        /// Message d'erreur
        /// </summary>
        public string Message = "";

        /// <summary>
        /// Erreur à l'origine de celle-ci, null si aucune
        /// </summary>
        public RestApiError InnerError;

        /// <summary>
        /// Pour la désérialisation
        /// </summary>
        public RestApiError()
        {
        }

        /// <summary>
        /// Erreur décrite par un message
        /// </summary>
        public RestApiError(string message)
        {
            Message = message ?? "";
        }

        /// <summary>
        /// Erreur décrite par une exception et celles qui l'ont causée
        /// </summary>
        public RestApiError(Exception ex)
        {
            Message = ex.Message;
            Module = ex.GetType().Name;
            if (ex.InnerException != null)
            {
                InnerError = new RestApiError(ex.InnerException);
            }
        }
    }
}
