using RepClient;

namespace LienSGBDM
{
    /// <summary>
    /// Service de réplication auquel le poste est lié : its host (name or address, an IPv6
    /// address without brackets), its web API with the session opened on it, and the licence it
    /// runs under.
    /// </summary>
    public partial class LienReplicateur
    {
        /// <summary>
        /// Host of the service, "" until linked.
        /// </summary>
        public string Host { get; set; } = "";

        /// <summary>
        /// Web API of the service, carrying the session.
        /// </summary>
        public WebAPI WebAPI { get; set; }

        /// <summary>
        /// Licence of the service.
        /// </summary>
        public IOLicence.IOLicence CurrentLicence { get; set; }
    }
}
