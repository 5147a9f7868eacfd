/*
 * Kinds of voucher, stored as int in bon.type_bon through MetierBon.SetBonTypeBon. Each
 * Description is the label shown, and 0 (Avoir) is what a new voucher starts with.
 */
using System.ComponentModel;

namespace norteRo.Metier.Vente
{
    /// <summary>
    /// Genre d'un bon (bon.type_bon)
    /// </summary>
    public enum TType_Bon
    {
        [Description("Avoir")]
        Avoir = 0,

        [Description("Bon cadeau")]
        Cadeau = 1,

        [Description("Bon de réduction")]
        Reduction = 2,

        [Description("Bon de fidélité")]
        Fidelite = 3,

        [Description("Arrhes / acompte")]
        Arrhes = 4,
    }
}
