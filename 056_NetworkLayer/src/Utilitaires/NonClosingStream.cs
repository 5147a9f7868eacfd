using System.IO;

namespace NetworkLayer.Utilitaires
{
    /// <summary>
    /// Passe tout au flux enveloppé sauf la fermeture : an enclosing writer or compressor can be
    /// disposed and the stream underneath stays open.
    /// </summary>
    public class NonClosingStream : Stream
    {
        readonly Stream _Source;

        public NonClosingStream(Stream source)
        {
            _Source = source;
        }

        public override bool CanRead { get { return _Source.CanRead; } }
        public override bool CanSeek { get { return _Source.CanSeek; } }
        public override bool CanWrite { get { return _Source.CanWrite; } }
        public override long Length { get { return _Source.Length; } }

        public override long Position
        {
            get { return _Source.Position; }
            set { _Source.Position = value; }
        }

        public override void Flush()
        {
            _Source.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _Source.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _Source.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            _Source.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _Source.Write(buffer, offset, count);
        }

        /// <summary>
        /// Flushes, and leaves the stream underneath open.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _Source.Flush();
        }
    }
}
