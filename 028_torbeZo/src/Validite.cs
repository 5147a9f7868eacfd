/*
 * Lists the kinds of validity period, each member tagged with a French System.ComponentModel
 * description.
 */
namespace torbeZo
{
    public enum Validite
    {
        
        [System.ComponentModel.Description("Aucune limite dans le temps")]
        Aucune,
        [System.ComponentModel.Description("Relative à la date de création de vente")]
        RelativeCreation, 
    	/// <summary>
    	/// Unlike RelativeCreation, this member's description says the validity date is pushed
    	/// forward at each sale.
    	/// </summary>
    	[System.ComponentModel.Description("Prolonger la date de validité à chaque vente")]
        RelativeVente, 
    	[System.ComponentModel.Description("Date précise dans l'année")]
        Fix
    }
}
