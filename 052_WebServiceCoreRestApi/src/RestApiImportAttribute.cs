namespace WebServiceCore.RestApi
{
    using System;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Expose dans une API REST des méthodes (annotées par <see cref="RestApiAttribute"/>) d'une autre classe
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RestApiImportAttribute : Attribute
    {
        /// <summary>
        /// Les méthodes importées
        /// </summary>
        public MethodInfo[] MethodsToImport { get; private set; }

        /// <summary>
        /// Importer des méthodes d'une autre classe
        /// </summary>
        /// <param name="type">la classe qui déclare les méthodes</param>
        /// <param name="methodNames">noms des méthodes, toutes celles annotées par <see cref="RestApiAttribute"/> s'il n'y en a pas</param>
        public RestApiImportAttribute(Type type, params string[] methodNames)
        {
            MethodsToImport = type.GetMethods()
                .Where(m => methodNames.Length == 0 ? m.GetCustomAttribute<RestApiAttribute>() != null : methodNames.Contains(m.Name))
                .ToArray();
        }
    }
}
