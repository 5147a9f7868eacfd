namespace EmbeddedHttpServer.Constants
{
    /// <summary>
    /// Le type de compression de donnée en sortie
    /// </summary>
    public enum HttpZipTransferPolicy
    {
        /// <summary>
        /// Jamais de compression
        /// </summary>
        Never,

        /// <summary>
        /// Automatiquement selon la taille du document
        /// </summary>
        Auto,

        /// <summary>
        /// Toujours la compression
        /// </summary>
        Always,

        /// <summary>
        /// Compression si le client la prend en charge, selon la taille du document (alias de <see cref="Auto"/>)
        /// </summary>
        IfSupported = Auto
    }
}
