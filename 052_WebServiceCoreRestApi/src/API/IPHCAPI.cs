namespace WebServiceCore.API
{
    /// <summary>
    /// Désigne une classe dont les méthodes publiques annotées par <see cref="PHCAPIAttribute"/> sont servies par
    /// <see cref="LegacyAPIManager"/> sous /core/api/&lt;Classe&gt;.&lt;Méthode&gt;
    /// </summary>
    public interface IPHCAPI
    {
    }
}
