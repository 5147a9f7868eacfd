namespace logger
{
    /// <summary>
    /// Fonctions propres à l'éditeur, auditées sous l'opération FonctionEditeur.
    /// </summary>
    public enum FonctionEditeurAuditNF525
    {
        MaintenanceBDD,
        SIEM_DemarrageArretApplication,
    }
}
