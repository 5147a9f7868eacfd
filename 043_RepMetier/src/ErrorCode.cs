namespace RepMetier
{
    /// <summary>
    /// Codes des erreurs levées par les objets métier.
    /// </summary>
    public static class ErrorCode
    {
        /// <summary>
        /// Erreur qui arrête le chargement ou la sauvegarde de l'objet
        /// </summary>
        public const uint Critical = 16777216;
    }
}
