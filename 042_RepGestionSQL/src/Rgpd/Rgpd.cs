namespace RepGestionSQL.Rgpd
{
    /// <summary>
    /// Base des structures d'échange qui portent des données personnelles (RGPD) : adresses,
    /// téléphones, dates d'une personne.
    /// </summary>
    public class Rgpd
    {
    }
}
