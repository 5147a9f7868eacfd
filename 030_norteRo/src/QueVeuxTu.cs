using System.ComponentModel;

namespace norteRo
{
    /// <summary>
    /// Ce que la saisie d'un code en caisse demande.
    /// </summary>
    public class QueVeuxTu
    {
        /// <summary>
        /// Action d'un code saisi sur une vente : sell the stock article of the code, or exchange
        /// it (a sale or, with a negative quantity, a return).
        /// </summary>
        public enum TAction
        {
            [Description("Article en stock")]
            ArticleStock = 0,

            [Description("Echange")]
            Changement = 1,
        }
    }
}
