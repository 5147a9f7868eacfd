/*
 * Wraps another stream and adds every byte read or written to each IOStats it was given, so one
 * transfer updates several counters at once. Only reads, writes and flushes pass through; length,
 * position and seeking throw.
 */
namespace EmbeddedHttpServer.Core
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Flux d'une connexion qui compte les octets lus et écrits dans plusieurs statistiques à la fois (connexion,
    /// adresse d'écoute, type de lien)
    /// </summary>
    internal class IOStatsStream : Stream
    {
        private readonly Stream _Inner;
        /// <summary>
        /// May hold null entries, which the counting skips, so a caller can pass a statistic it
        /// does not have.
        /// </summary>
        private readonly IOStats[] _Stats;

        public IOStatsStream(Stream inner, params IOStats[] stats)
        {
            _Inner = inner;
            _Stats = stats;
        }

        private void CountRead(int n)
        {
            foreach (var s in _Stats)
            {
                s?.AddReaded(n);
            }
        }

        private void CountWritten(int n)
        {
            foreach (var s in _Stats)
            {
                s?.AddWritten(n);
            }
        }

        public override bool CanRead => _Inner.CanRead;

        public override bool CanSeek => false;

        public override bool CanWrite => _Inner.CanWrite;

        public override long Length => throw new NotSupportedException();

        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Counts what the inner stream returned, not what was asked: a request for 4096 bytes
            // that gets 100 adds 100, and the end of the stream adds 0.
            int n = _Inner.Read(buffer, offset, count);
            CountRead(n);
            return n;
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            int n = await _Inner.ReadAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false);
            CountRead(n);
            return n;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _Inner.Write(buffer, offset, count);
            // Counted only after the inner write returns, so a write that throws adds nothing.
            CountWritten(count);
        }

        public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            // The same rule holds for the awaited write: bytes are counted once it has completed.
            await _Inner.WriteAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false);
            CountWritten(count);
        }

        public override void Flush()
        {
            _Inner.Flush();
        }

        public override Task FlushAsync(CancellationToken cancellationToken)
        {
            return _Inner.FlushAsync(cancellationToken);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}
