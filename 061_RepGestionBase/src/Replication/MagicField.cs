using System;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Champ dont la valeur est un numéro que la réplication donne à l'exécution. It carries a
    /// magic number: the first instruction of an operation (or of a context's transaction) that
    /// inserts it gets a new number; the others that carry the same magic number get that
    /// number. A field created with a value keeps it and makes it the magic number's value.
    /// </summary>
    [Serializable]
    public class MagicField : Field
    {
        /// <summary>
        /// Numéro magique du champ
        /// </summary>
        [XmlAttribute("m")]
        public long MagicID;

        public MagicField()
        {
        }

        /// <summary>
        /// Champ dont le numéro sera donné à l'insertion
        /// </summary>
        public MagicField(string Champ)
            : this(Champ, "", MagicNumber.CreateMagic())
        {
        }

        public MagicField(string Champ, string Value)
            : this(Champ, Value, MagicNumber.CreateMagic())
        {
        }

        public MagicField(string Champ, object Value)
            : this(Champ, Value == null ? "" : ToSqlText(Value), MagicNumber.CreateMagic())
        {
        }

        /// <summary>
        /// Champ d'un numéro magique déjà connu ; an empty Value waits for the number.
        /// </summary>
        public MagicField(string Champ, string Value, long MagicID)
        {
            this.Champ = Champ;
            this.Value = Value ?? "";
            this.MagicID = MagicID;
        }

        public MagicField(string Champ, string Value, MagicNumber MagicNumber)
            : this(Champ, Value, MagicNumber.Magic)
        {
        }

        /// <summary>
        /// True while the number is not known yet.
        /// </summary>
        [XmlIgnore]
        public bool IsPending
        {
            get { return string.IsNullOrEmpty(Value); }
        }
    }
}
