namespace WebServiceCore.RestApi
{
    using System;

    /// <summary>
    /// Précise où lire la valeur d'un paramètre d'API REST
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    public class RestApiParamAttribute : Attribute
    {
        /// <summary>
        /// Où lire la valeur
        /// </summary>
        public ParamLocation Location { get; set; } = ParamLocation.Query;
    }
}
