namespace Echeancier
{
    /// <summary>
    /// Delay between the invoice and the first instalment, in whole months; DatePrecise lets the
    /// user type the date.
    /// </summary>
    public enum DelaiPaiement
    {
        Reception,
        Trente,
        Soixante,
        QuatreVingtDix,
        CentVingt,
        DatePrecise,
    }
}
