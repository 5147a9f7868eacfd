namespace piu_Gueltes
{
    /// <summary>
    /// Who the incentive results are computed for.
    /// </summary>
    public enum BeneficiaireGueltes
    {
        Vendeur,
        Magasin,
    }
}
