using System.ComponentModel;

namespace RepCommon
{
    /// <summary>
    /// Statut d'une ligne de vente : the kind of price it was sold at (detvte.statuvte).
    /// </summary>
    public enum StatutVte
    {
        [Description("Prix normal")]
        Normal = 0,

        [Description("Remise")]
        Remise = 1,

        [Description("Solde")]
        Solde = 2,

        [Description("Promotion")]
        Promotion = 3,
    }
}
