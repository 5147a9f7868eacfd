namespace norroZo.Core
{
    /// <summary>
    /// Description d'une application externe du magasin d'applications : its kind, the web path
    /// where a web application is served, and the API classes it is granted.
    /// </summary>
    public class AppInfo
    {
        /// <summary>
        /// Genre d'application ; WebCatalogueAPI is a web catalogue that can be given its
        /// identifiers through the service's /app-bind/ page.
        /// </summary>
        public enum AppType
        {
            Generic,
            Polaris,
            Api,
            NodeJs,
            Zip,
            WebCatalogueAPI,
        }

        public AppType Type { get; set; }

        /// <summary>
        /// Identifiant de l'application (nom de son archive WebApps/&lt;Id&gt;.zip)
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Chemin web où l'application est servie (/apps/&lt;Id&gt;/...)
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Noms des classes d'API accordées aux accès qui déclarent l'application
        /// </summary>
        public string[] Api { get; set; }

        /// <summary>
        /// Ses API sont aussi accordées aux postes d'accès des terminaux (connexion historique)
        /// </summary>
        public bool LegacyConnect { get; set; }
    }
}
