using System;

namespace RepClient.Utilitaires.ExpSchema
{
    /// <summary>
    /// Appartenance d'un profil à un groupe (table groupe_profils_composition)
    /// </summary>
    [Serializable]
    public class ExpSchemaGroupeProfilsComposition
    {
        public string groupname = "";
        /// <summary>Nom d'utilisateur du profil</summary>
        public string profils = "";
        public bool actif;
    }
}
