using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using RepClient.RepMessaging;

namespace NetworkLayer.Comm
{
    /// <summary>
    /// Paquet du protocole binaire : une requête (commande + données), une ligne de réponse à une
    /// requête (code + données), ou une notice (en-tête + données) que le service pousse de
    /// lui-même.
    /// <para>On the wire (integers little-endian):
    /// <code>
    /// byte  0x02 (STX, never the first byte of an HTTP request)
    /// byte  kind: 'Q' query, 'R' response, 'N' notice
    /// byte  properties: 1 crypted, 2 zipped
    /// int32 id: chosen by the sender of a query, repeated by each line of its answer; 0 for a notice
    /// int32 code: response code (RepProtocol), 0 otherwise
    /// int32 length, then the command / notice head in UTF-8 (a response repeats its query's command)
    /// int32 length, then the data: UTF-8 text, gzipped when zipped, then crypted when crypted
    ///       (the algorithm of the link in CBC mode, a random IV first).
    /// </code></para>
    /// <para>A response whose code is below 250 is an intermediate line: the answer to a query goes
    /// on until a line with a code of 250 or more.</para>
    /// </summary>
    public class VNWPacket
    {
        internal const byte Marker = 0x02;

        /// <summary>
        /// The first code that ends the answer to a query.
        /// </summary>
        public const int FirstFinalCode = 250;

        [Flags]
        public enum PacketProperty
        {
            None = 0,
            Crypted = 1,
            Zipped = 2,
        }

        /// <summary>
        /// Other spelling of the properties.
        /// </summary>
        public static class VPacketProperties
        {
            public const PacketProperty VPP_ACC_PACKET_CRYPTED = PacketProperty.Crypted;
        }

        internal enum PacketKind : byte
        {
            Query = (byte)'Q',
            Response = (byte)'R',
            Notice = (byte)'N',
        }

        /// <summary>
        /// Given to StreamWrite handlers: what they write is added to the packet's data.
        /// </summary>
        public class StreamWriteEventArgs
        {
            public readonly BinaryWriter OutputStream;

            public StreamWriteEventArgs(BinaryWriter outputStream)
            {
                OutputStream = outputStream;
            }
        }

        public delegate void StreamWriteHandler(StreamWriteEventArgs Args);

        /// <summary>
        /// Called when the packet is sent, to write data after Data (large answers built while
        /// they are sent).
        /// </summary>
        public event StreamWriteHandler StreamWrite;

        internal PacketKind Kind { get; private set; }

        public int Id { get; internal set; }

        /// <summary>
        /// Response code (RepProtocol); 0 for a query or a notice.
        /// </summary>
        public int Code { get; private set; }

        /// <summary>
        /// Command of a query (or of the query a response answers), head of a notice.
        /// </summary>
        public string Query { get; private set; }

        public string Data { get; private set; }

        /// <summary>
        /// Size of the data in bytes, before zipping; for a packet with StreamWrite handlers,
        /// known once it has been sent.
        /// </summary>
        public int DataSize { get; private set; }

        /// <summary>
        /// For a received packet, how it travelled; for a sent one, how it was sent.
        /// </summary>
        public PacketProperty Properties { get; private set; }

        public bool IsNotice
        {
            get { return Kind == PacketKind.Notice; }
        }

        /// <summary>
        /// A response line that ends the answer to its query.
        /// </summary>
        public bool IsFinal
        {
            get { return Kind == PacketKind.Response && Code >= FirstFinalCode; }
        }

        VNWCrypting _Crypting;
        VNWZipping _Zipping;

        VNWPacket(PacketKind kind, int id, int code, string query, string data)
        {
            Kind = kind;
            Id = id;
            Code = code;
            Query = query ?? "";
            Data = data ?? "";
            DataSize = Encoding.UTF8.GetByteCount(Data);
        }

        public void SetEncryption(VNWCrypting crypting)
        {
            _Crypting = crypting;
        }

        public void SetZipping(VNWZipping zipping)
        {
            _Zipping = zipping;
        }

        #region Construction

        /// <summary>
        /// Query from a command line: the first word is the command, the rest the data.
        /// </summary>
        public static VNWPacket BuildQuery(string commandLine)
        {
            string[] parts = (commandLine ?? "").Split(new[] { ' ' }, 2);
            return BuildQuery(parts[0], parts.Length > 1 ? parts[1] : "");
        }

        public static VNWPacket BuildQuery(string command, string data)
        {
            return new VNWPacket(PacketKind.Query, 0, 0, command, data);
        }

        /// <summary>
        /// A line of the answer to a query.
        /// </summary>
        public static VNWPacket BuildResponse(VNWPacket query, int code, string data)
        {
            return new VNWPacket(PacketKind.Response, query != null ? query.Id : 0, code, query?.Query, data);
        }

        public static VNWPacket BuildResponse(VNWPacket query, RepProtocol code, string data)
        {
            return BuildResponse(query, (int)code, data);
        }

        public static VNWPacket BuildNotice(string head, string data)
        {
            return new VNWPacket(PacketKind.Notice, 0, 0, head, data);
        }

        #endregion

        #region Wire format

        /// <summary>
        /// The frame of this packet for a link with the given capabilities.
        /// </summary>
        internal byte[] Encode(VNWCapabilities caps)
        {
            byte[] data = Encoding.UTF8.GetBytes(Data);
            var handlers = StreamWrite;
            if (handlers != null)
            {
                using (var buffer = new MemoryStream())
                {
                    var writer = new BinaryWriter(buffer, Encoding.UTF8);
                    writer.Write(data);
                    handlers(new StreamWriteEventArgs(writer));
                    writer.Flush();
                    data = buffer.ToArray();
                }
            }
            DataSize = data.Length;

            var properties = PacketProperty.None;
            bool zip = _Zipping == VNWZipping.Zipping
                || (_Zipping == VNWZipping.Default && caps.SupportZipping > 0 && data.Length > caps.SupportZipping);
            if (zip)
            {
                data = Zip(data);
                properties |= PacketProperty.Zipped;
            }

            bool crypt = _Crypting == VNWCrypting.CryptedOnly || (_Crypting == VNWCrypting.None && caps.CanCrypt);
            if (crypt)
            {
                data = Crypt(caps, data);
                properties |= PacketProperty.Crypted;
            }
            Properties = properties;

            byte[] head = Encoding.UTF8.GetBytes(Query);
            using (var frame = new MemoryStream(19 + head.Length + data.Length))
            {
                var writer = new BinaryWriter(frame);
                writer.Write(Marker);
                writer.Write((byte)Kind);
                writer.Write((byte)properties);
                writer.Write(Id);
                writer.Write(Code);
                writer.Write(head.Length);
                writer.Write(head);
                writer.Write(data.Length);
                writer.Write(data);
                writer.Flush();
                return frame.ToArray();
            }
        }

        /// <summary>
        /// Reads the next frame; null when the link ends between two frames.
        /// </summary>
        /// <param name="readExact">Fills the whole buffer from the link, or returns false if the
        /// link ends before the first byte.</param>
        internal static VNWPacket Decode(Func<byte[], bool> readExact, VNWCapabilities caps)
        {
            var header = new byte[15];
            if (!readExact(header))
                return null;
            if (header[0] != Marker)
                throw new InvalidDataException("Trame VNW invalide");

            var kind = (PacketKind)header[1];
            var properties = (PacketProperty)header[2];
            int id = BitConverter.ToInt32(header, 3);
            int code = BitConverter.ToInt32(header, 7);
            byte[] head = ReadBlock(readExact, BitConverter.ToInt32(header, 11));
            byte[] data = ReadBlock(readExact, ReadLength(readExact));

            if ((properties & PacketProperty.Crypted) != 0)
                data = Decrypt(caps, data);
            if ((properties & PacketProperty.Zipped) != 0)
                data = Unzip(data);

            var packet = new VNWPacket(kind, id, code, Encoding.UTF8.GetString(head), Encoding.UTF8.GetString(data));
            packet.Properties = properties;
            return packet;
        }

        static int ReadLength(Func<byte[], bool> readExact)
        {
            var length = new byte[4];
            if (!readExact(length))
                throw new EndOfStreamException();
            return BitConverter.ToInt32(length, 0);
        }

        static byte[] ReadBlock(Func<byte[], bool> readExact, int length)
        {
            var block = new byte[length];
            if (length > 0 && !readExact(block))
                throw new EndOfStreamException();
            return block;
        }

        static byte[] Zip(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress, true))
                    gzip.Write(data, 0, data.Length);
                return output.ToArray();
            }
        }

        static byte[] Unzip(byte[] data)
        {
            using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }

        static byte[] Crypt(VNWCapabilities caps, byte[] data)
        {
            using (var algorithm = caps.CreateAlgorithm())
            {
                algorithm.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(algorithm.IV, 0, algorithm.IV.Length);
                    using (var crypto = new CryptoStream(output, algorithm.CreateEncryptor(), CryptoStreamMode.Write))
                        crypto.Write(data, 0, data.Length);
                    return output.ToArray();
                }
            }
        }

        static byte[] Decrypt(VNWCapabilities caps, byte[] data)
        {
            using (var algorithm = caps.CreateAlgorithm())
            {
                var iv = new byte[algorithm.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                algorithm.IV = iv;
                using (var decryptor = algorithm.CreateDecryptor())
                    return decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
            }
        }

        #endregion

        public override string ToString()
        {
            switch (Kind)
            {
                case PacketKind.Response:
                    return Code.ToString() + " " + Data;
                default:
                    return Query + " " + Data;
            }
        }
    }
}
