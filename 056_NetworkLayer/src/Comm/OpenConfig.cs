using NetworkLayer.Utilitaires;

namespace NetworkLayer.Comm
{
    /// <summary>
    /// Où et comment ouvrir une liaison cliente (VNWClient.Open).
    /// </summary>
    public class OpenConfig
    {
        public VNWURL URL;

        /// <summary>
        /// Milliseconds given to the connection to be made.
        /// </summary>
        public int ConnectTimeout = 15000;

        public OpenConfig(VNWURL url)
        {
            URL = url;
        }
    }
}
