namespace RepDaemon.Impression
{
    /// <summary>
    /// État d'un ticket d'impression dans la file de sa clé d'imprimante.
    /// </summary>
    public enum EtatTicketImpression
    {
        /// <summary>Ticket introuvable (expiré, purgé ou inconnu).</summary>
        Inconnu,
        /// <summary>Ticket en attente derrière un autre porteur.</summary>
        EnAttente,
        /// <summary>Ticket porteur de l'accès à l'imprimante.</summary>
        Accorde,
    }
}
