namespace EmbeddedHttpServer
{
    using System.IO;
    using System.Net.Sockets;

    /// <summary>
    /// Connexion dont les premiers octets ne sont pas du HTTP : elle est confiée à un autre protocole
    /// </summary>
    public class CompatibilityRequiredEventArgs
    {
        /// <summary>
        /// La connexion TCP
        /// </summary>
        public TcpClient TcpLnk { get; private set; }

        /// <summary>
        /// Le flux de la connexion (déchiffré sur un port SSL)
        /// </summary>
        public Stream NetStream { get; private set; }

        /// <summary>
        /// Les octets déjà lus sur le flux, à traiter avant la suite
        /// </summary>
        public byte[] BufferRead { get; private set; }

        internal CompatibilityRequiredEventArgs(TcpClient tcpLnk, Stream netStream, byte[] bufferRead)
        {
            TcpLnk = tcpLnk;
            NetStream = netStream;
            BufferRead = bufferRead;
        }
    }
}
