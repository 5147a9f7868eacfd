namespace WebServiceCore.RestApi
{
    using System.ComponentModel;
    using System.Reflection;

    /// <summary>
    /// Description d'un paramètre d'une méthode d'API REST : où lire sa valeur et comment la convertir
    /// </summary>
    public class RestApiParamInfo
    {
        /// <summary>
        /// Où lire la valeur
        /// </summary>
        public enum ParameterLocation
        {
            /// <summary>Dans les paramètres de l'adresse</summary>
            Query,

            /// <summary>Dans le chemin</summary>
            Path,

            /// <summary>Dans le corps de la requête</summary>
            Body
        }

        /// <summary>
        /// Le paramètre de la méthode
        /// </summary>
        public ParameterInfo ParamInfo { get; private set; }

        /// <summary>
        /// Convertisseur depuis le texte, null si le type n'en a pas (la valeur est alors lue en JSON ou en XML)
        /// </summary>
        public TypeConverter ParamConverter { get; set; }

        /// <summary>
        /// Où lire la valeur
        /// </summary>
        public ParameterLocation ParamLocation { get; set; }

        /// <summary>
        /// Pour un paramètre lu dans le chemin, rang de la partie du chemin qui le porte (les parties étant séparées
        /// par « / », la première, vide, avant le « / » initial, de rang 0) ; -1 tant qu'il n'est pas calculé
        /// </summary>
        public int PathIndex { get; set; } = -1;

        public RestApiParamInfo(ParameterInfo paramInfo)
        {
            ParamInfo = paramInfo;
        }
    }
}
