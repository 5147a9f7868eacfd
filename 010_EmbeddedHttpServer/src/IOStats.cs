namespace EmbeddedHttpServer
{
    using System.Threading;

    /// <summary>
    /// Compteurs d'octets lus et écrits
    /// </summary>
    public class IOStats
    {
        internal long _Readed;
        internal long _Written;

        /// <summary>
        /// Octets lus
        /// </summary>
        public long Readed => Interlocked.Read(ref _Readed);

        /// <summary>
        /// Octets écrits
        /// </summary>
        public long Written => Interlocked.Read(ref _Written);

        internal void AddReaded(long count)
        {
            Interlocked.Add(ref _Readed, count);
        }

        internal void AddWritten(long count)
        {
            Interlocked.Add(ref _Written, count);
        }

        /// <summary>
        /// Copie figée des compteurs
        /// </summary>
        public IOStats Copy()
        {
            return new IOStats() { _Readed = Readed, _Written = Written };
        }

        /// <summary>
        /// Différence des compteurs entre deux copies
        /// </summary>
        public static IOStats operator -(IOStats a, IOStats b)
        {
            return new IOStats() { _Readed = a.Readed - (b?.Readed ?? 0), _Written = a.Written - (b?.Written ?? 0) };
        }
    }
}
