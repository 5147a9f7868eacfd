using System.Globalization;

namespace RepGestionBase
{
    /// <summary>
    /// Forme des valeurs dans les données signées des documents NF525 (the "rate\tamount\t..."
    /// text of montantpartaux): invariant culture, as MAJJourneeNF525 writes the same column of
    /// entvte.
    /// </summary>
    public static class Signature
    {
        /// <summary>
        /// Taux de taxe : "20", "5.5"
        /// </summary>
        public static string FormatNF525DocumentTaxe(decimal Taux)
        {
            return Taux.ToString("0.####", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Montant : "12.50", two decimals at least
        /// </summary>
        public static string FormatNF525DocumentDecimal(decimal Montant)
        {
            return Montant.ToString("0.00##", CultureInfo.InvariantCulture);
        }
    }
}
