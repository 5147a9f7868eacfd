namespace logger
{
    /// <summary>
    /// Opérations inscrites sur la piste d'audit NF525 (journal des évènements techniques). La
    /// valeur est le code de l'évènement, écrit sur la piste ; le nom est celui qu'envoient les
    /// terminaux.
    /// </summary>
    public enum OperationAuditNF525
    {
        ArretApplicatif = 40,
        DemarrageApplicatif = 80,
        DefautIntegrite = 90,
        FonctionSpeciale = 100,
        FinFonctionSpeciale = 105,
        ExportationDonnees = 110,
        AjoutPointDeVente = 126,
        SuppressionPointDeVente = 127,
        ImportationDonnees = 140,
        Restauration = 220,
        Sauvegarde = 230,
        OperationMaintenance = 240,
        InstallationNouvelleVersionMajeurDuLogiciel = 250,
        InstallationNouvelleVersionMineurDuLogiciel = 255,
        InitialisationDonnees = 260,
        /// <summary>
        /// Fonction propre à l'éditeur, précisée par FonctionEditeurAuditNF525 dans les
        /// informations de la ligne.
        /// </summary>
        FonctionEditeur = 1000,
    }
}
