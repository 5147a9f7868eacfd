namespace ralrifen_Referencier.Common
{
    /// <summary>
    /// Séparateur des champs d'une ligne de fichier texte (see LecteurFile.AvSplit)
    /// </summary>
    public enum TSeparateur
    {
        /// <summary>
        /// Tabulation
        /// </summary>
        TABULATION,

        /// <summary>
        /// ';'
        /// </summary>
        POINT_VIRGULE,

        /// <summary>
        /// '.'
        /// </summary>
        POINT
    }
}
