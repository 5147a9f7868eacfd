namespace WebServiceCore.RestApi
{
    /// <summary>
    /// Format des données d'une réponse d'API
    /// </summary>
    public enum ReturnDataCoding
    {
        /// <summary>JSON</summary>
        JSON,

        /// <summary>XML</summary>
        XML
    }
}
