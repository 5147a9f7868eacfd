using System;

namespace RepClient.Utilitaires.ExpSchema
{
    /// <summary>
    /// Paramètre exporté (tables params_base, params_magasin, params_profil, params_magasin_profil) ; magasin et profil ne servent qu'aux tables qui les portent
    /// </summary>
    [Serializable]
    public class ExpSchemaParams
    {
        public string No_magasin = "";
        public string No_profil = "";
        public string Params_key = "";
        public string Params_value = "";
        public int Flag;
    }
}
