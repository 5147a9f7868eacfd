namespace WebServiceCore.RestApi
{
    /// <summary>
    /// Une ressource d'API REST exige-t-elle une session ?
    /// </summary>
    public enum NeedSessionOptions
    {
        /// <summary>Non</summary>
        No,

        /// <summary>Oui</summary>
        Yes,

        /// <summary>Oui, sauf pour un appel par la boucle locale</summary>
        YesOrLocal
    }
}
