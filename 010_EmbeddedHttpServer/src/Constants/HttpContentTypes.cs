namespace EmbeddedHttpServer.Constants
{
    /// <summary>
    /// Constantes de type de contenu HTTP
    /// </summary>
    public static class HttpContentTypes
    {
        /// <summary>
        /// Type de contenu textuel simple
        /// </summary>
        public const string TextPlain = "text/plain; charset=utf-8";

        /// <summary>
        /// Type de contenu XML standard
        /// </summary>
        public const string Xml = "text/xml; charset=utf-8";

        /// <summary>
        /// Type de contenu HTML standard
        /// </summary>
        public const string Html = "text/html; charset=utf-8";

        /// <summary>
        /// Type de contenu Json standard
        /// </summary>
        public const string Json = "application/json; charset=utf-8";
    }
}
