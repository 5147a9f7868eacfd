namespace RepCommon
{
    /// <summary>
    /// Taille d'une photo servie : the original, or a thumbnail whose box grows with the value
    /// (see norroZo.Utilitaire.MetierSequencePhoto.GetSizeFromType). The other names the callers
    /// use stand for the same sizes: XS (and k48), Petite (and Reduite), Moyenne, Grande, XL.
    /// </summary>
    public enum PhotoSize
    {
        ORIGINAL = 0,
        EXTRA_SMALL = 1,
        SMALL = 2,
        MEDIUM = 3,
        BIG = 4,
        EXTRA_BIG = 5,

        XS = EXTRA_SMALL,
        k48 = EXTRA_SMALL,
        Petite = SMALL,
        Reduite = SMALL,
        Moyenne = MEDIUM,
        Grande = BIG,
        XL = EXTRA_BIG
    }
}
