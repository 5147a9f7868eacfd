namespace RepDaemon.Utilitaires
{
    /// <summary>
    /// Actions que le serveur de licences demande en réponse au signalement d'utilisation (-1 is
    /// its error answer).
    /// </summary>
    public enum SignalResponses
    {
        Disallow = 1,
        ForceReload = 2,
        ContactInfosAccepted = 3,
        HaveMessage = 4,
        GetLatestLicence = 5,
    }
}
