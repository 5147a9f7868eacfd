namespace norroZo.Utilitaire
{
    /// <summary>
    /// Nature d'un média d'une séquence (photo.typemedia)
    /// </summary>
    public enum TypeMedia
    {
        PHOTO = 0,
        VIDEOEXTERNAL = 1,
        WEB = 2,
        ACHAT = 3
    }
}
