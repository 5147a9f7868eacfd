namespace RepClient.Constantes
{
    /// <summary>
    /// Etat d'un service dans une resynchronisation générale (colonne rep_sync.state, en entier)
    /// </summary>
    public enum RepSyncStates
    {
        /// <summary>Resynchronisation demandée par le superviseur (valeur par défaut de la colonne)</summary>
        NotSync = 0,
        /// <summary>Le service est prêt à être resynchronisé</summary>
        ReadyForResync = 1,
        /// <summary>Le service est prêt à renvoyer ses données</summary>
        ReadyForSend = 2,
    }
}
