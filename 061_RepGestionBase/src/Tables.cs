namespace RepGestionBase
{
    /// <summary>
    /// Tables nommées par leur nom SQL (Tables.ligvte.ToString() gives "ligvte").
    /// </summary>
    public enum Tables
    {
        ligvte,
        facture,
    }
}
