/*
 * Holds one societe row as serializable public fields. Every string starts empty, so nothing is
 * null on a new instance. Date_exercice is plain text, so no date format is checked.
 */
using System;

namespace RepClient.Utilitaires.ExpSchema
{
    /// <summary>
    /// Société exportée (table societe)
    /// </summary>
    [Serializable]
    public class ExpSchemaSociete
    {
        public string No_societe = "";
        public string No_pays = "";
        public string Nom = "";
        public string Adresse1 = "";
        public string Adresse2 = "";
        public string Adresse3 = "";
        public string Code_postal = "";
        public string Ville = "";
        public string Tel = "";
        public string Fax = "";
        public string Date_exercice = "";
        public string Siret = "";
        public string Ordrecheque = "";
        public string Mail = "";
        public string Web = "";
    }
}
