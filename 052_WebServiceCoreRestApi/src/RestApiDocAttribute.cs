namespace WebServiceCore.RestApi
{
    using System;

    /// <summary>
    /// Description d'une API, d'une méthode d'API REST ou d'un de ses paramètres, reprise dans la documentation
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Parameter, AllowMultiple = false)]
    public class RestApiDocAttribute : Attribute
    {
        /// <summary>
        /// La description
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Décrire une API, une méthode ou un paramètre
        /// </summary>
        public RestApiDocAttribute(string description)
        {
            Description = description;
        }
    }
}
