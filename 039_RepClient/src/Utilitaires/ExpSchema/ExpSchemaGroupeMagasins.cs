using System;
using System.Collections.Generic;

namespace RepClient.Utilitaires.ExpSchema
{
    /// <summary>
    /// Groupe de magasins exporté (tables groupe_magasins et magasin_groupe)
    /// </summary>
    [Serializable]
    public class ExpSchemaGroupeMagasins
    {
        public string No_Groupe_Magasins = "";
        public string Libelle = "";
        /// <summary>Codes numériques des magasins du groupe</summary>
        public List<int> Magasins = new List<int>();
    }
}
