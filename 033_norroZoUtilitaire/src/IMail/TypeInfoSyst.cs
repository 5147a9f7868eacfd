namespace norroZo.IMail
{
    /// <summary>
    /// Notification système : each is a group of profiles (groupe_profils.groupname is its name)
    /// that receives the system messages of that kind (MetierMsg.SystemSend).
    /// </summary>
    public enum TypeInfoSyst
    {
        administrateur,
        Info,
        InfoAutome,
        Debut,
        Support,
        IsyCloud,
        EvAchatAchatVente,
        EvAchatRepVente,
        EvVenteReap
    }
}
