namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Grilles de niveaux: the grids a level of the classification may take.
    /// </summary>
    public class MetierGrilleNiveau
    {
        /// <summary>
        /// A grid offered for a level, by its label.
        /// </summary>
        public class LienGrilleNiveau
        {
            public string Libelle { get; set; } = "";
        }
    }
}
