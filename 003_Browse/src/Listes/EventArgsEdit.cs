using System;

namespace Listes
{
    /// <summary>
    /// Cellule changée par la saisie dans une liste : its row and column places, and the value
    /// given (the text typed, or the new check state).
    /// </summary>
    public class EventArgsEdit : EventArgs
    {
        public EventArgsEdit(int Ligne, int Colonne, object Valeur)
        {
            this.Ligne = Ligne;
            this.Colonne = Colonne;
            this.Valeur = Valeur;
        }

        public int Ligne { get; private set; }
        public int Colonne { get; private set; }
        public object Valeur { get; private set; }
    }
}
