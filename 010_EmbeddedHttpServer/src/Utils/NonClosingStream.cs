/*
 * Stream that forwards reads, writes, seeks, length and flush calls straight to a wrapped stream
 * but never closes it. Disposing it only flushes the inner stream, and only when that stream is
 * writable, then runs the base Stream disposal. An outer wrapper such as a writer or an encrypting
 * stream can thus be disposed, pushing its buffered bytes through, while the inner stream stays
 * open.
 */
namespace EmbeddedHttpServer.Utils
{
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Flux qui passe tout au flux enveloppé sauf la fermeture : un flux qui l'enveloppe à son tour (écrivain,
    /// chiffrement...) peut être fermé sans fermer le flux d'origine.
    /// </summary>
    public class NonClosingStream : Stream
    {
        /// <summary>
        /// The wrapped stream; this class never disposes it, so whoever created it must close it.
        /// </summary>
        private readonly Stream _Inner;

        public NonClosingStream(Stream inner)
        {
            _Inner = inner;
        }

        public override bool CanRead => _Inner.CanRead;

        public override bool CanSeek => _Inner.CanSeek;

        public override bool CanWrite => _Inner.CanWrite;

        public override long Length => _Inner.Length;

        /// <summary>
        /// Setting the position moves the inner stream itself, so both share one position.
        /// </summary>
        public override long Position { get => _Inner.Position; set => _Inner.Position = value; }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _Inner.Read(buffer, offset, count);
        }

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            return _Inner.ReadAsync(buffer, offset, count, cancellationToken);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _Inner.Write(buffer, offset, count);
        }

        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            return _Inner.WriteAsync(buffer, offset, count, cancellationToken);
        }

        public override void Flush()
        {
            _Inner.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _Inner.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            _Inner.SetLength(value);
        }

        /// <summary>
        /// Vide le tampon du flux enveloppé sans le fermer
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Flushes only on an explicit Dispose, not from a finalizer (disposing false), and
            // only if the inner stream can write.
            if (disposing && _Inner.CanWrite)
            {
                _Inner.Flush();
            }
            base.Dispose(disposing);
        }
    }
}
