/*
 * Wraps a writable stream and adds up the bytes passed through Write. Length and Position both
 * report that count, and reading, seeking and resizing throw NotSupportedException. It owns the
 * inner stream and disposes of it along with itself.
 */
using System.IO;

namespace sydaZo.PrestaShop.Utilitaires
{
    /// <summary>
    /// Flux d'écriture qui compte les octets écrits (Written) avant de les passer au flux
    /// sous-jacent, closed with it.
    /// </summary>
    public class StatsStream : Stream
    {
        private readonly Stream _Inner;

        public long Written { get; private set; }

        public StatsStream(Stream Inner)
        {
            _Inner = Inner;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _Inner.Write(buffer, offset, count);
            // Counted after the inner write returns, so a write that throws is not added.
            Written += count;
        }

        public override void Flush() => _Inner.Flush();
        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => Written;
        /// <summary>
        /// Position equals the byte count, so after writing 3 then 5 bytes both Length and Position
        /// read 8.
        /// </summary>
        public override long Position { get => Written; set => throw new System.NotSupportedException(); }
        public override int Read(byte[] buffer, int offset, int count) => throw new System.NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new System.NotSupportedException();
        public override void SetLength(long value) => throw new System.NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            // Only when called from Dispose, not from a finaliser, is the inner stream disposed of
            // along with this one.
            if (disposing)
                _Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
