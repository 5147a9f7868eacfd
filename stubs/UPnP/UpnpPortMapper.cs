// Stand-in for the router's UPnP port mapping (opening the service's ports on the internet box).
// No router answers here: discovery finds none, and no port is opened.
namespace EmbeddedHttpServer.UPnP
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Opens TCP ports on the router of the local network.
    /// </summary>
    public class UpnpPortMapper
    {
        /// <summary>
        /// Maps the port on the router to this machine; false when no router was found.
        /// </summary>
        public Task<bool> MapAsync(int port, string description)
        {
            return Task.FromResult(false);
        }
    }
}
