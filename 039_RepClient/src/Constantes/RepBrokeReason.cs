namespace RepClient.Constantes
{
    /// <summary>
    /// Raison de la coupure d'une connexion par le service (kick)
    /// </summary>
    public enum RepBrokeReason
    {
        /// <summary>Aucune raison particulière (fermeture normale)</summary>
        Nothing = 0,
        /// <summary>Arrêt du service</summary>
        ServiceStop = 1,
        /// <summary>Arrêt demandé par l'utilisateur (restauration)</summary>
        UserShutdown = 2,
        /// <summary>Coupure par un administrateur (commande kick)</summary>
        CST_BROKEREASON_KICKED = 3,
        /// <summary>Le même utilisateur s'est connecté ailleurs</summary>
        MultipleConnectionDetected = 4,
        /// <summary>Le même NUR s'est reconnecté</summary>
        NURHasBeenReconnected = 5,
        /// <summary>Restauration de la base en cours</summary>
        BROKE_DURING_RESTORE = 6,
        /// <summary>Mise à jour du logiciel</summary>
        BROKE_REASON_UPDATING = 7,
        /// <summary>Sauvegarde de la base en cours</summary>
        BddSave = 8,
        /// <summary>Réinitialisation générale (import de schéma)</summary>
        GlobalReset = 9,
        /// <summary>Service (ré)initialisé (resynchronisation générale, isolation)</summary>
        ServiceInitialized = 10,
        /// <summary>Configuration modifiée</summary>
        S5_CONFIG_CHANGED = 11,
        /// <summary>Droits de l'utilisateur restreints</summary>
        UserRestrained = 12,
        /// <summary>Accès API refusé</summary>
        ApiRefused = 13,
        /// <summary>Connexion non autorisée</summary>
        NotAllowed = 14,
        /// <summary>Fermeture sur sortie du logiciel</summary>
        CloseByExit = 15,
        /// <summary>Renouvellement automatique de la licence</summary>
        Autorenewal = 16,
        /// <summary>Les frontaux doivent se reconnecter</summary>
        HandFront = 17,
        /// <summary>Les terminaux changent de licence</summary>
        TerminalsChangeLicence = 18,
    }
}
