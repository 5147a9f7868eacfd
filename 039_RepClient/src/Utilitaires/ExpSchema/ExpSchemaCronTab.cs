using System;

namespace RepClient.Utilitaires.ExpSchema
{
    /// <summary>
    /// Tâche automatisée d'un service (table crontab) ; User est le nom d'utilisateur de son profil
    /// </summary>
    [Serializable]
    public class ExpSchemaCronTab
    {
        public string User = "";
        public string Libelle = "";
        public string Minutes = "";
        public string Heures = "";
        public string Jom = "";
        public string Mois = "";
        public string Annee = "";
        public string Jos = "";
        public string Operation = "";
        public string Args = "";
        public string Options = "";
        public DateTime? Lastexecution;
        public DateTime? Nextexecution;
    }
}
