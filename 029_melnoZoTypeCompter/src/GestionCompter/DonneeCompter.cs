using System;
using norteRo.Metier;

namespace melnoZo.TypeCompter.GestionCompter
{
    /// <summary>
    /// Comptage d'un capteur à une heure, read from a counter's file: entries positive, exits
    /// negative once the reader applied the sensor's direction.
    /// </summary>
    public class DonneeCompter
    {
        public DateTime Date;
        public DateTime Heure;
        public int IdCapteur;
        public int IdMachine;

        /// <summary>
        /// Magasin du compteur
        /// </summary>
        public long Mo_Magasin;

        public int Passage;
        public MetierCompteurPassage.TSens Sens;
    }
}
