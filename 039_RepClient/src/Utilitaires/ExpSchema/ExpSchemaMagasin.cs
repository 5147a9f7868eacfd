/*
 * Holds one magasin row as plain public fields, marked [Serializable] so the whole object can be
 * serialized at once. Every string field starts as an empty string and Flag starts at 0, so a new
 * instance holds no null until a caller stores one. Numbers and codes are kept as text.
 */
using System;

namespace RepClient.Utilitaires.ExpSchema
{
    /// <summary>
    /// Magasin exporté (table magasin)
    /// </summary>
    [Serializable]
    public class ExpSchemaMagasin
    {
        public string No_magasin = "";
        public string Code_Magasin = "";
        public string No_societe = "";
        public string No_pays = "";
        public string No_monnaies = "";
        /// <summary>Deuxième monnaie (vide : aucune)</summary>
        public string No_double_monnaie = "";
        public string Nom = "";
        public string Adresse1 = "";
        public string Adresse2 = "";
        public string Adresse3 = "";
        public string Code_postal = "";
        public string Ville = "";
        public string Tel1 = "";
        public string Tel2 = "";
        public string Tel3 = "";
        public string Fax = "";
        public string Mail = "";
        public string Web = "";
        public int Flag;
        /// <summary>Code numérique du magasin (vide : aucun)</summary>
        public string Code_depot = "";
        public string JourOuverture = "";
    }
}
