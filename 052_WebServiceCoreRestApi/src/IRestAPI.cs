namespace WebServiceCore.RestApi
{
    /// <summary>
    /// Désigne une classe dont les méthodes annotées par <see cref="RestApiAttribute"/> sont exposées par
    /// <see cref="RestAPIManager"/>
    /// </summary>
    public interface IRestAPI
    {
    }
}
