namespace Echeancier
{
    /// <summary>
    /// Choix d'un bon de commande (entcde AS e) among those of the condition given; OK gives its
    /// number in NoBonCdeSelected.
    /// </summary>
    public class SelectBonCommande : SelectBonReception
    {
        public SelectBonCommande(string Condition) : base(Condition, "entcde", "e.no_entcde", "e.code_ent", "Bons de commande")
        {
        }

        /// <summary>
        /// Number of the bon chosen.
        /// </summary>
        public string NoBonCdeSelected
        {
            get { return NoBonSelected; }
        }
    }
}
