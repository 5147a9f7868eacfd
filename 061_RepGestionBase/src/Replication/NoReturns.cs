using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TemplateObjet;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Ce que rend l'application d'opérations : the number of rows changed and the numbers the
    /// replication gave (to magic numbers, and to new rows).
    /// </summary>
    [Serializable]
    public class NoReturns : SerializableXml<NoReturns>
    {
        /// <summary>
        /// Numéro donné par la réplication
        /// </summary>
        [Serializable]
        public class MagicReturn
        {
            /// <summary>
            /// Numéro magique auquel le numéro a été donné ; 0 for a new row without one
            /// </summary>
            [XmlAttribute]
            public long MagicID;

            [XmlAttribute]
            public string Table;

            [XmlAttribute]
            public string Champ;

            /// <summary>
            /// Numéro donné
            /// </summary>
            [XmlAttribute]
            public string Valeur;

            public override string ToString()
            {
                return Table + "." + Champ + "=" + Valeur;
            }
        }

        /// <summary>
        /// Nombre de lignes modifiées
        /// </summary>
        [XmlAttribute]
        public int NbModifs;

        /// <summary>
        /// Numéros des opérations enregistrées
        /// </summary>
        [XmlElement("Op")]
        public List<ulong> OpIds = new List<ulong>();

        [XmlElement("Magic")]
        public List<MagicReturn> ListMagic = new List<MagicReturn>();

        /// <summary>
        /// Ajoute ce que d'autres opérations ont rendu.
        /// </summary>
        public void Add(NoReturns Other)
        {
            if (Other == null || Other == this)
                return;
            NbModifs += Other.NbModifs;
            OpIds.AddRange(Other.OpIds);
            ListMagic.AddRange(Other.ListMagic);
        }

        /// <summary>
        /// Numéro donné au numéro magique, null when none was.
        /// </summary>
        public string GetMagic(long MagicID)
        {
            MagicReturn magic = ListMagic.Find(m => m.MagicID == MagicID);
            return magic?.Valeur;
        }

        internal void AddMagic(long MagicID, string Table, string Champ, string Valeur)
        {
            ListMagic.Add(new MagicReturn { MagicID = MagicID, Table = Table, Champ = Champ, Valeur = Valeur });
        }
    }
}
