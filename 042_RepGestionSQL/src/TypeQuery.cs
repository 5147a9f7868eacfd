namespace RepGestionSQL
{
    /// <summary>
    /// Manière d'exécuter une requête.
    /// </summary>
    public enum TypeQuery
    {
        /// <summary>
        /// Lecture : les lignes sont passées à DatasTraitment
        /// </summary>
        SQL = 0,
        /// <summary>
        /// Instruction sans résultat
        /// </summary>
        NonQuery = 1,
        /// <summary>
        /// Une seule valeur, passée à DatasTraitment dans ScalarResult
        /// </summary>
        EasyScalar = 2,
    }
}
