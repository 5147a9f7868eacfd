using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Liste d'instructions, dans l'ordre où elles s'appliquent.
    /// </summary>
    [Serializable]
    [XmlRoot("Instructions")]
    public class Instructions : List<Instruction>
    {
        private static readonly object _Sync = new object();
        private static XmlSerializer _Serializer;

        public Instructions()
        {
        }

        public Instructions(IEnumerable<Instruction> Instructions)
        {
            if (Instructions != null)
                AddRange(Instructions);
        }

        /// <summary>
        /// Ajoute toutes les instructions d'une liste.
        /// </summary>
        public void Add(IEnumerable<Instruction> Instructions)
        {
            if (Instructions != null)
                AddRange(Instructions);
        }

        private static XmlSerializerNamespaces Namespaces
        {
            get
            {
                var namespaces = new XmlSerializerNamespaces();
                namespaces.Add("", "");
                return namespaces;
            }
        }

        private static XmlSerializer Serializer
        {
            get
            {
                lock (_Sync)
                    return _Serializer ?? (_Serializer = new XmlSerializer(typeof(Instructions)));
            }
        }

        /// <summary>
        /// XML des instructions, sur une ligne
        /// </summary>
        public string ToXml()
        {
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                Serializer.Serialize(writer, this, Namespaces);
            return text.ToString();
        }

        public static Instructions LoadFromXml(string Xml)
        {
            using (var reader = new StringReader(Xml))
                return (Instructions)Serializer.Deserialize(reader);
        }

        /// <summary>
        /// Écrit les instructions en XML indenté, pour être lues par quelqu'un.
        /// </summary>
        public void SaveToHumanXmlStream(TextWriter Writer)
        {
            using (var writer = XmlWriter.Create(Writer, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true, CloseOutput = false }))
                Serializer.Serialize(writer, this, Namespaces);
        }

        /// <summary>
        /// À appeler quand la base a été restaurée ou vidée : what the instructions kept from the
        /// base no longer holds.
        /// </summary>
        public static void AppeleMoiApresRestauration()
        {
            Instruction.ClearBuffer();
        }
    }
}
