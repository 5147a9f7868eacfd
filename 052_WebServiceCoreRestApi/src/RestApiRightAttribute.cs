namespace WebServiceCore.RestApi
{
    using System;
    using IOLicence;

    /// <summary>
    /// Droits nécessaires pour appeler une méthode d'API REST : la session doit détenir tous les droits de l'un au
    /// moins des attributs posés sur la méthode.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class RestApiRightAttribute : Attribute
    {
        internal readonly CSTRights[] _Rights;

        /// <summary>
        /// Exiger des droits
        /// </summary>
        /// <param name="rights">droits qui doivent être tous détenus</param>
        public RestApiRightAttribute(params CSTRights[] rights)
        {
            _Rights = rights;
        }
    }
}
