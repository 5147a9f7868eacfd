using System.IO.Ports;

namespace Port
{
    /// <summary>
    /// Réglage du port série d'un périphérique : its name ("COM1", "/dev/ttyS0") and the line
    /// settings. An empty name means no port is set.
    /// </summary>
    public class TOptionPort
    {
        public string NomPort = "";
        public int Vitesse = 9600;
        public Parity Parite = Parity.None;
        public int BitsDonnees = 8;
        public StopBits BitsStop = StopBits.One;

        /// <summary>
        /// Liaison série décrite par ce réglage ; null when no port is set.
        /// </summary>
        public IPort CreatePort()
        {
            if (string.IsNullOrEmpty(NomPort))
                return null;
            return new PortSerie(this);
        }
    }
}
