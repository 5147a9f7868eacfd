namespace WebServiceCore.RestApi
{
    /// <summary>
    /// Où lire la valeur d'un paramètre d'API REST
    /// </summary>
    public enum ParamLocation
    {
        /// <summary>Dans les paramètres de l'adresse</summary>
        Query,

        /// <summary>Dans le chemin (route avec « {nom} »)</summary>
        Path,

        /// <summary>Dans le corps de la requête (JSON ou XML)</summary>
        Body
    }
}
