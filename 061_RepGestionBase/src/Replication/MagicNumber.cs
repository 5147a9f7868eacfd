using System;
using System.Threading;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Numéro magique : il désigne, avant l'exécution, un numéro que la réplication donnera.
    /// Magic numbers are unique within the process.
    /// </summary>
    [Serializable]
    public class MagicNumber
    {
        private static long _Last = DateTime.UtcNow.Ticks & 0x0FFFFFFFFFFFL;

        [XmlAttribute("m")]
        public long Magic;

        public MagicNumber()
        {
        }

        private MagicNumber(long Magic)
        {
            this.Magic = Magic;
        }

        /// <summary>
        /// Nouveau numéro magique
        /// </summary>
        public static MagicNumber CreateMagic()
        {
            return new MagicNumber(Interlocked.Increment(ref _Last));
        }

        /// <summary>
        /// Numéro magique déjà donné, pour désigner le même numéro
        /// </summary>
        public static MagicNumber CreateMagic(long Magic)
        {
            return new MagicNumber(Magic);
        }

        public override string ToString()
        {
            return Magic.ToString();
        }
    }
}
