namespace Listes
{
    /// <summary>
    /// Cellule d'une ligne, made with its value and its look.
    /// </summary>
    public class BListViewModule : BListViewSubItem
    {
        public BListViewModule(object Donnee)
            : this(Donnee, 0)
        {
        }

        public BListViewModule(object Donnee, int Apparence)
        {
            donnee = Donnee;
            this.Apparence = Apparence;
        }
    }
}
