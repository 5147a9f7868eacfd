namespace EmbeddedHttpServer.Core
{
    using System;
    using System.IO;
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>
    /// Lecture tamponnée d'une connexion : lignes de l'en-tête HTTP, puis octets du corps. Les octets déjà lus dans
    /// le tampon sont rendus avant ceux de la connexion.
    /// </summary>
    internal class HttpConnectionReader
    {
        private readonly Stream _Stream;
        private readonly byte[] _Buffer = new byte[16384];
        private int _Pos;
        private int _Len;

        public HttpConnectionReader(Stream stream)
        {
            _Stream = stream;
        }

        /// <summary>
        /// Nombre d'octets en attente dans le tampon
        /// </summary>
        public int Buffered => _Len - _Pos;

        /// <summary>
        /// Octet en attente à la position donnée du tampon
        /// </summary>
        public byte this[int index] => _Buffer[_Pos + index];

        /// <summary>
        /// Copie des octets en attente dans le tampon
        /// </summary>
        public byte[] GetBuffered()
        {
            var result = new byte[Buffered];
            Array.Copy(_Buffer, _Pos, result, 0, result.Length);
            return result;
        }

        /// <summary>
        /// Lit des octets de la connexion à la suite du tampon ; 0 en fin de connexion, ou si rien n'est arrivé dans le
        /// délai (en millisecondes, infini si négatif) : la connexion est alors fermée par <paramref name="onTimeout"/>.
        /// </summary>
        public async Task<int> FillAsync(int timeout = -1, Action onTimeout = null)
        {
            Compact();

            Task<int> read = _Stream.ReadAsync(_Buffer, _Len, _Buffer.Length - _Len);
            if (timeout >= 0 && await Task.WhenAny(read, Task.Delay(timeout)).ConfigureAwait(false) != read)
            {
                // la lecture abandonnée échouera à la fermeture : son erreur est observée ici
                _ = read.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                onTimeout?.Invoke();
                return 0;
            }

            int n = await read.ConfigureAwait(false);
            _Len += n;
            return n;
        }

        /// <summary>
        /// Lit une ligne terminée par CRLF (ou LF), sans la fin de ligne ; null en fin de connexion ou à l'expiration
        /// du délai.
        /// </summary>
        public async Task<string> ReadLineAsync(int timeout = -1, Action onTimeout = null)
        {
            int scanned = 0;
            while (true)
            {
                for (int i = _Pos + scanned; i < _Len; i++)
                {
                    if (_Buffer[i] == (byte)'\n')
                    {
                        int end = i > _Pos && _Buffer[i - 1] == (byte)'\r' ? i - 1 : i;
                        string line = Encoding.UTF8.GetString(_Buffer, _Pos, end - _Pos);
                        _Pos = i + 1;
                        return line;
                    }
                }
                scanned = Buffered;
                if (await FillAsync(timeout, onTimeout).ConfigureAwait(false) == 0)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Lit une ligne terminée par CRLF (ou LF), sans la fin de ligne ; null en fin de connexion
        /// </summary>
        public string ReadLine()
        {
            int scanned = 0;
            while (true)
            {
                for (int i = _Pos + scanned; i < _Len; i++)
                {
                    if (_Buffer[i] == (byte)'\n')
                    {
                        int end = i > _Pos && _Buffer[i - 1] == (byte)'\r' ? i - 1 : i;
                        string line = Encoding.UTF8.GetString(_Buffer, _Pos, end - _Pos);
                        _Pos = i + 1;
                        return line;
                    }
                }
                scanned = Buffered;
                Compact();
                int n = _Stream.Read(_Buffer, _Len, _Buffer.Length - _Len);
                if (n == 0)
                {
                    return null;
                }
                _Len += n;
            }
        }

        /// <summary>
        /// Lit des octets : d'abord ceux du tampon, puis ceux de la connexion
        /// </summary>
        public async Task<int> ReadAsync(byte[] buffer, int offset, int count)
        {
            if (Buffered > 0)
            {
                return Take(buffer, offset, count);
            }
            return await _Stream.ReadAsync(buffer, offset, count).ConfigureAwait(false);
        }

        /// <summary>
        /// Lit des octets : d'abord ceux du tampon, puis ceux de la connexion
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            if (Buffered > 0)
            {
                return Take(buffer, offset, count);
            }
            return _Stream.Read(buffer, offset, count);
        }

        private void Compact()
        {
            if (_Pos > 0)
            {
                Array.Copy(_Buffer, _Pos, _Buffer, 0, Buffered);
                _Len -= _Pos;
                _Pos = 0;
            }
            if (_Len == _Buffer.Length)
            {
                throw new InvalidDataException("ligne HTTP trop longue");
            }
        }

        private int Take(byte[] buffer, int offset, int count)
        {
            int n = Math.Min(count, Buffered);
            Array.Copy(_Buffer, _Pos, buffer, offset, n);
            _Pos += n;
            return n;
        }
    }
}
