namespace piu_Gueltes
{
    /// <summary>
    /// Layout of the incentive results: per salesperson or per store, detailed or not, one page
    /// per beneficiary or not.
    /// </summary>
    public class ResultsGueltesOptions
    {
        public BeneficiaireGueltes Beneficiaire = BeneficiaireGueltes.Vendeur;
        public bool Detailed;
        public bool UnePageParEntite;
    }
}
