namespace WebServiceCore.API
{
    using System;

    /// <summary>
    /// Description d'un paramètre d'une méthode d'API
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    public class PHCAPIParamDocAttribute : Attribute
    {
        /// <summary>
        /// Description du paramètre
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Faux si le paramètre est facultatif pour l'appelant
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// Commentaire sur l'obligation du paramètre (description, si elle n'est pas donnée)
        /// </summary>
        public string IParamRequieredComment { get; set; }

        /// <summary>
        /// Décrire un paramètre
        /// </summary>
        public PHCAPIParamDocAttribute(string description = null, bool required = true)
        {
            Description = description;
            Required = required;
        }
    }
}
