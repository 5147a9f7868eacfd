using System;
using TemplateObjet;

namespace RepCommon
{
    /// <summary>
    /// Paramètres de la journée d'une caisse, as a till sends them (XML) with the MAJVTE and
    /// MajVteNF525 commands: the store (its code), the sale day and the till, and whether the day
    /// is to be closed once updated.
    /// Inferred: nothing of the first class was shipped; the fields are the ones a day of sales
    /// (table entvte: no_magasin, date_vte, caisse, cloture) is found and closed by.
    /// </summary>
    [Serializable]
    public class ParameCaisse : SerializableXml<ParameCaisse>
    {
        /// <summary>
        /// Code du magasin (magasin.code_magasin)
        /// </summary>
        public int CodeMagasin;

        /// <summary>
        /// Jour des ventes (entvte.date_vte)
        /// </summary>
        public DateTime DateVte = DateTime.Today;

        /// <summary>
        /// Numéro de la caisse (entvte.caisse)
        /// </summary>
        public int Caisse;

        /// <summary>
        /// Clôturer la journée après sa mise à jour (entvte.cloture) : a closed day takes no more
        /// sales.
        /// </summary>
        public bool Cloture;
    }
}
