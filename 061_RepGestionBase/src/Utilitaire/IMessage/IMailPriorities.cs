namespace RepGestionBase.Utilitaire.IMessage
{
    /// <summary>
    /// Priorité d'un message interne.
    /// </summary>
    public enum IMailPriorities
    {
        Lowest,
        Low,
        Normal,
        High,
        Highest,
        /// <summary>Autre nom de Highest</summary>
        Maximum = Highest,
    }
}
