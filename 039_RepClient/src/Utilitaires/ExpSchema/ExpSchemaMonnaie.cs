/*
 * Holds one monnaies row as serializable public fields; the strings start empty and flag starts at
 * 0.
 */
using System;

namespace RepClient.Utilitaires.ExpSchema
{
    /// <summary>
    /// Monnaie exportée (table monnaies)
    /// </summary>
    [Serializable]
    public class ExpSchemaMonnaie
    {
        public string no_monnaie = "";
        public string nom = "";
        public string symbole = "";
        public string code_int = "";
        public int flag;
    }
}
