namespace EmbeddedHttpServer.Core
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Corps d'une requête : lu sur la connexion, limité à la longueur annoncée (Content-Length) ou décodé par
    /// morceaux (Transfer-Encoding: chunked).
    /// </summary>
    internal class HttpRequestBodyStream : Stream
    {
        private readonly HttpConnectionReader _Reader;
        private readonly bool _Chunked;
        private long _Remaining;
        private bool _Ended;
        private bool _AfterChunk;

        /// <summary>
        /// Corps de longueur connue
        /// </summary>
        public HttpRequestBodyStream(HttpConnectionReader reader, long contentLength)
        {
            _Reader = reader;
            _Remaining = contentLength;
            _Ended = contentLength <= 0;
        }

        /// <summary>
        /// Corps envoyé par morceaux
        /// </summary>
        public HttpRequestBodyStream(HttpConnectionReader reader)
        {
            _Reader = reader;
            _Chunked = true;
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override long Length => throw new NotSupportedException();

        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!Prepare() || count == 0)
            {
                return 0;
            }
            int n = _Reader.Read(buffer, offset, (int)Math.Min(count, _Remaining));
            return Consumed(n);
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            if (!await PrepareAsync().ConfigureAwait(false) || count == 0)
            {
                return 0;
            }
            int n = await _Reader.ReadAsync(buffer, offset, (int)Math.Min(count, _Remaining)).ConfigureAwait(false);
            return Consumed(n);
        }

        /// <summary>
        /// Lit et ignore ce qui reste du corps, pour que la requête suivante puisse être lue sur la connexion
        /// </summary>
        public async Task DrainAsync()
        {
            var buffer = new byte[16384];
            while (await ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false) > 0)
            {
            }
        }

        /// <summary>
        /// Vrai s'il reste des octets à lire ; pour un corps par morceaux, lit au besoin la taille du morceau suivant
        /// </summary>
        private bool Prepare()
        {
            if (_Ended)
            {
                return false;
            }
            if (_Chunked && _Remaining == 0)
            {
                if (_AfterChunk)
                {
                    // fin de ligne qui suit les données du morceau précédent
                    _Reader.ReadLine();
                    _AfterChunk = false;
                }
                if (!StartChunk(_Reader.ReadLine()))
                {
                    // dernier morceau : les lignes de fin (trailers) vont jusqu'à la ligne vide
                    while (!string.IsNullOrEmpty(_Reader.ReadLine()))
                    {
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Comme <see cref="Prepare"/>, en lisant la connexion de façon asynchrone
        /// </summary>
        private async Task<bool> PrepareAsync()
        {
            if (_Ended)
            {
                return false;
            }
            if (_Chunked && _Remaining == 0)
            {
                if (_AfterChunk)
                {
                    await _Reader.ReadLineAsync().ConfigureAwait(false);
                    _AfterChunk = false;
                }
                if (!StartChunk(await _Reader.ReadLineAsync().ConfigureAwait(false)))
                {
                    while (!string.IsNullOrEmpty(await _Reader.ReadLineAsync().ConfigureAwait(false)))
                    {
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Lit la ligne de taille d'un morceau ; faux pour le dernier morceau (taille nulle)
        /// </summary>
        private bool StartChunk(string line)
        {
            if (line == null)
            {
                throw new EndOfStreamException("corps de requête interrompu");
            }
            int ext = line.IndexOf(';');
            _Remaining = long.Parse(ext < 0 ? line.Trim() : line.Substring(0, ext).Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            _Ended = _Remaining == 0;
            return !_Ended;
        }

        private int Consumed(int n)
        {
            if (n == 0)
            {
                throw new EndOfStreamException("corps de requête interrompu");
            }
            _Remaining -= n;
            if (_Remaining == 0)
            {
                _AfterChunk = _Chunked;
                _Ended = !_Chunked;
            }
            return n;
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}
