namespace Echeancier
{
    /// <summary>
    /// How the amount of a single instalment is taken from the invoice total.
    /// </summary>
    public enum TypeMontant
    {
        ResteFacture,
        Quart,
        Tiers,
        Moitie,
        DeuxTiers,
        TroisQuarts,
        SaisieDirecte,
        Somme = SaisieDirecte,
        Pourcentage,
    }
}
