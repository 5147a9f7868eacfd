namespace norteRo.Metier
{
    /// <summary>
    /// Passages comptés à l'entrée des magasins (table compterpassage), as the people counters'
    /// files give them (melnoZo.TypeCompter).
    /// </summary>
    public class MetierCompteurPassage
    {
        /// <summary>
        /// Sens de passage d'un capteur : entries count positive, exits negative; a sensor that
        /// counts both ways counts each person twice.
        /// </summary>
        public enum TSens
        {
            ENTREE = 1,
            SORTIE = 2,
            ENTREE_SORTIE = 3
        }
    }
}
