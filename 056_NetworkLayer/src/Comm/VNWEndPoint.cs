using System;
using System.IO;
using NetworkLayer.Stats;

namespace NetworkLayer.Comm
{
    /// <summary>
    /// Un bout d'une liaison du protocole binaire (VNWPacket) : le flux, ce qui a été convenu avec
    /// l'autre bout, et les statistiques de transfert. Writes are serialised; reads are done by one
    /// thread.
    /// </summary>
    public abstract class VNWEndPoint
    {
        public VNWCapabilities EndPointCaps { get; } = new VNWCapabilities();

        /// <summary>
        /// Where the bytes sent and received are counted; null: not counted.
        /// </summary>
        public VNWLinkDuplexStats Stats { get; set; }

        Stream _Stream;
        byte[] _Prefix;
        int _PrefixPosition;
        readonly object _WriteSync = new object();

        /// <summary>
        /// Start of reading and writing on a stream.
        /// </summary>
        /// <param name="prefix">Bytes already read from the stream (by whoever handed it over),
        /// read again before the stream.</param>
        protected void AttachStream(Stream stream, byte[] prefix)
        {
            _Stream = stream;
            _Prefix = prefix;
            _PrefixPosition = 0;
        }

        protected Stream LinkStream
        {
            get { return _Stream; }
        }

        /// <summary>
        /// Sends a packet, crypted and zipped as it and the link ask.
        /// </summary>
        protected void WritePacket(VNWPacket packet)
        {
            var stream = _Stream;
            if (stream == null)
                throw new IOException("Liaison fermée");
            byte[] frame = packet.Encode(EndPointCaps);
            lock (_WriteSync)
            {
                stream.Write(frame, 0, frame.Length);
                stream.Flush();
            }
            Stats?.Send.Collect(frame.Length);
        }

        /// <summary>
        /// Reads the next packet; null when the other end has closed the link.
        /// </summary>
        protected VNWPacket ReadPacket()
        {
            long read = 0;
            var packet = VNWPacket.Decode(buffer =>
            {
                bool full = ReadExact(buffer);
                read += buffer.Length;
                return full;
            }, EndPointCaps);
            if (packet != null)
                Stats?.Receive.Collect(read);
            return packet;
        }

        /// <summary>
        /// Fills the buffer; false if the stream ends before its first byte.
        /// </summary>
        bool ReadExact(byte[] buffer)
        {
            int done = 0;
            if (_Prefix != null && _PrefixPosition < _Prefix.Length)
            {
                done = Math.Min(buffer.Length, _Prefix.Length - _PrefixPosition);
                Array.Copy(_Prefix, _PrefixPosition, buffer, 0, done);
                _PrefixPosition += done;
            }
            while (done < buffer.Length)
            {
                int n = _Stream.Read(buffer, done, buffer.Length - done);
                if (n <= 0)
                {
                    if (done == 0)
                        return false;
                    throw new EndOfStreamException();
                }
                done += n;
            }
            return true;
        }
    }
}
