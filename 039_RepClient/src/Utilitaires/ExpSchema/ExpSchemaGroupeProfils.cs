using System;

namespace RepClient.Utilitaires.ExpSchema
{
    /// <summary>
    /// Groupe de profils exporté (table groupe_profils)
    /// </summary>
    [Serializable]
    public class ExpSchemaGroupeProfils
    {
        public string groupname = "";
        public string rights = "";
    }
}
