namespace RepGestionBase.Utilitaire.TacheCron
{
    /// <summary>
    /// Panneau de saisie des arguments d'une tâche automatisée : the arguments go in and out as
    /// the XML stored in crontab.args.
    /// </summary>
    public interface ICronConfControl
    {
        void LoadFromString(string XML);
        string SaveToString();
        void PostData(string NoProfil);
    }
}
