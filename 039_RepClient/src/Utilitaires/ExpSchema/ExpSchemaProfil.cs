using System;

namespace RepClient.Utilitaires.ExpSchema
{
    /// <summary>
    /// Profil utilisateur exporté (table profil)
    /// </summary>
    [Serializable]
    public class ExpSchemaProfil
    {
        public string No_profil = "";
        public string No_magasin = "";
        public string Utilisateur = "";
        public string Password = "";
        public int Type_prog;
        public string Sqlpoint = "";
        public string Rights = "";
        public string Startprog = "";
        public string Icon = "";
        public int Flag;
        public string Datafilters = "";
        public string Tel = "";
        public string Poste = "";
        public string Mail = "";
        public string Work = "";
        /// <summary>Début des heures de travail (seule l'heure compte)</summary>
        public DateTime Workhourstart;
        /// <summary>Fin des heures de travail (seule l'heure compte)</summary>
        public DateTime Workhourend;
        public string Workstrdays = "";
        public string Workstrmonths = "";
        public bool Outsideallowed;
    }
}
