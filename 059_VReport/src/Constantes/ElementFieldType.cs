namespace VReport.Constantes
{
    /// <summary>
    /// Kind of value a report element holds, which decides how it is formatted and exported.
    /// </summary>
    public enum ElementFieldType
    {
        Reference,
        Money,
        UnitPrice,
        Quantity,
        Multiplic,
        Decimal,
        Percentage,
        Date,
        Heure,
        Semaine,
        Quinzaine,
        Mois,
        Trimestre,
        Bool,
        Enum,
        Image,
        RefPhoto,
    }
}
