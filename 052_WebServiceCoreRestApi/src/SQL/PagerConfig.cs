using System.ComponentModel;

namespace WebServiceCore.SQL
{
    /// <summary>
    /// Page demandée d'une liste : Nb rows from row Debut, sorted on the member Sort (then on the
    /// key of the object), with the total count when TI is set.
    /// </summary>
    [Description("Pagination d'une liste")]
    public class PagerConfig
    {
        [Description("Première ligne renvoyée (à partir de 0)")]
        public int Debut = 0;

        [Description("Nombre de lignes renvoyées (0 : toutes)")]
        public int Nb = 100;

        [Description("Membre sur lequel trier, suivi de DESC pour un tri décroissant")]
        public string Sort;

        [Description("Calculer le nombre total de lignes")]
        public bool TI = true;

        /// <summary>
        /// Toutes les lignes, sans total.
        /// </summary>
        public static PagerConfig All
        {
            get { return new PagerConfig { Nb = 0, TI = false }; }
        }
    }
}
