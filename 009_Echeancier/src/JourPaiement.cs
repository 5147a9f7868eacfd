namespace Echeancier
{
    /// <summary>
    /// Day of the month the instalments fall on: the invoice date itself or a fixed day.
    /// </summary>
    public enum JourPaiement
    {
        DateExacte,
        Premier,
        Dix,
        Quinze,
        Vingt,
        FinMois,
    }
}
