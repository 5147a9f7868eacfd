namespace EmbeddedHttpServer.Constants
{
    using System;

    /// <summary>
    /// Les méthodes de compression prises en charge
    /// </summary>
    [Flags]
    public enum HttpCompressionMethod
    {
        /// <summary>
        /// Aucune méthode de compression
        /// </summary>
        none = 0,

        /// <summary>
        /// La méthode de compression gzip
        /// </summary>
        gzip = 2,

        /// <summary>
        /// La méthode de compression deflate
        /// </summary>
        deflate = 1
    }
}
