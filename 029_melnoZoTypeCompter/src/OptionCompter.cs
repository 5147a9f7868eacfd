using System.Collections.Generic;
using norteRo.Metier;

namespace melnoZo.TypeCompter
{
    /// <summary>
    /// Réglage d'un compteur de passages : its store, its number of sensors (the machine number
    /// of the formats that have none) and the direction of each sensor, by position.
    /// </summary>
    public class OptionCompter
    {
        /// <summary>
        /// Réglage d'un capteur
        /// </summary>
        public class OptionCapteur
        {
            public MetierCompteurPassage.TSens Sens = MetierCompteurPassage.TSens.ENTREE_SORTIE;
        }

        public string No_Magasin;
        public int NbCapteur;
        public List<OptionCapteur> OptionsCapteurs = new List<OptionCapteur>();
    }
}
