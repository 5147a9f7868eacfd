using System;
using System.Security.Cryptography;

namespace NetworkLayer.Comm
{
    /// <summary>
    /// Ce qui a été convenu avec l'autre bout d'une liaison : version du protocole, compression,
    /// chiffrement, options, et ce que l'on sait du chemin réseau.
    /// </summary>
    public class VNWCapabilities
    {
        /// <summary>
        /// Options of a link that the other end may switch (command OPTIONS, «Nom=0|1»).
        /// </summary>
        [Flags]
        public enum PacketOptions
        {
            None = 0,

            /// <summary>Notices are sent to the other end; when off, they are dropped.</summary>
            Notices = 1,
        }

        /// <summary>
        /// Version announced by the other end in HELLO. From 2 on, commands acknowledge a query
        /// (ACK_DESC, ACK_RECEIVED) before answering it.
        /// </summary>
        public int ProtocolVersion { get; set; } = 1;

        /// <summary>
        /// Data larger than this many bytes is zipped before sending; 0: never.
        /// </summary>
        public int SupportZipping { get; set; }

        /// <summary>
        /// The link is considered safe from listening.
        /// </summary>
        public bool IsNetworkSure { get; set; }

        public VNWTypeNetPath TypeNetwork { get; set; }

        /// <summary>
        /// The other end comes through Internet.
        /// </summary>
        public bool IsOutsideLAN
        {
            get { return TypeNetwork == VNWTypeNetPath.Internet; }
        }

        public PacketOptions ProtocolFlags { get; set; } = PacketOptions.Notices;

        public VNWCryptingMethod CryptingMethod { get; private set; }

        byte[] _Key;

        /// <summary>
        /// Agrees on the algorithm and key of the link. A key that the algorithm refuses (wrong
        /// size, weak DES key) leaves the link without crypting, which CryptingMethod then shows.
        /// </summary>
        public void SetCryptingMethod(VNWCryptingMethod method, byte[] key)
        {
            CryptingMethod = VNWCryptingMethod.NoCrypting;
            _Key = null;
            if (method == VNWCryptingMethod.NoCrypting || key == null)
                return;
            try
            {
                using (var algorithm = CreateAlgorithm(method))
                    algorithm.Key = key;
            }
            catch (CryptographicException)
            {
                return;
            }
            _Key = (byte[])key.Clone();
            CryptingMethod = method;
        }

        internal bool CanCrypt
        {
            get { return _Key != null; }
        }

        /// <summary>
        /// Algorithm of the link, keyed; the caller sets the IV and disposes it.
        /// </summary>
        internal SymmetricAlgorithm CreateAlgorithm()
        {
            if (_Key == null)
                throw new VNWPacketCryptMissingKeyException();
            var algorithm = CreateAlgorithm(CryptingMethod);
            algorithm.Key = _Key;
            return algorithm;
        }

        static SymmetricAlgorithm CreateAlgorithm(VNWCryptingMethod method)
        {
            switch (method)
            {
                case VNWCryptingMethod.Des:
                    var des = DES.Create();
                    des.Mode = CipherMode.CBC;
                    des.Padding = PaddingMode.PKCS7;
                    return des;
                default:
                    throw new NotSupportedException(method.ToString());
            }
        }
    }
}
