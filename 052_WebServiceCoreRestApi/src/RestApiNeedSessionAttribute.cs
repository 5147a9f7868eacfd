namespace WebServiceCore.RestApi
{
    using System;

    /// <summary>
    /// Indique si les ressources d'une API REST (classe) ou une ressource (méthode) exigent une session
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public class RestApiNeedSessionAttribute : Attribute
    {
        /// <summary>
        /// Exigence de session
        /// </summary>
        public NeedSessionOptions Options { get; private set; }

        public RestApiNeedSessionAttribute(NeedSessionOptions options = NeedSessionOptions.Yes)
        {
            Options = options;
        }
    }
}
