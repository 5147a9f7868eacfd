namespace EmbeddedHttpServer
{
    /// <summary>
    /// Gestionnaire d'une connexion dont les premiers octets ne sont pas du HTTP
    /// </summary>
    public delegate void CompatibilityRequiredHandler(CompatibilityRequiredEventArgs args);
}
