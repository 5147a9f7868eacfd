namespace RepMetier
{
    /// <summary>
    /// Donnée d'un objet métier donnée à l'appelant : a view over one of its records.
    /// </summary>
    public abstract class MetierData
    {
        protected readonly TClassTable ParentClassTable;

        protected MetierData(TClassTable ParentClassTable)
        {
            this.ParentClassTable = ParentClassTable;
        }
    }
}
