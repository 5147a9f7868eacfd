using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace TemplateObjet
{
    /// <summary>
    /// XML form of T through the XmlSerializer. The plain loads give default(T) on any error,
    /// the WithError loads throw it. Derived types that T may hold are declared once with
    /// AddInheritance.
    /// </summary>
    [Serializable]
    public class SerializableXml<T>
    {
        static readonly object _Sync = new object();
        static Type[] _ExtraTypes = Type.EmptyTypes;
        static XmlSerializer _Serializer;

        /// <summary>
        /// The serializer is built once per T and set of declared types, because each build
        /// generates code.
        /// </summary>
        static XmlSerializer Serializer
        {
            get
            {
                lock (_Sync)
                {
                    if (_Serializer == null)
                        _Serializer = new XmlSerializer(typeof(T), _ExtraTypes);
                    return _Serializer;
                }
            }
        }

        /// <summary>
        /// Declares types derived from T, or from the types it holds, so that they can be written
        /// and read back.
        /// </summary>
        public static void AddInheritance(params Type[] types)
        {
            lock (_Sync)
            {
                _ExtraTypes = _ExtraTypes.Union(types.Where(t => t != null)).ToArray();
                _Serializer = null;
            }
        }

        public static T LoadFromXML(string xml)
        {
            try { return LoadFromXMLWithError(xml); }
            catch { return default(T); }
        }

        public static T LoadFromXML(TextReader reader)
        {
            try { return (T)Serializer.Deserialize(reader); }
            catch { return default(T); }
        }

        /// <summary>
        /// Reads the XML from the stream (to its end), default(T) on any error.
        /// </summary>
        public static T LoadFromXML(Stream stream)
        {
            try { return (T)Serializer.Deserialize(stream); }
            catch { return default(T); }
        }

        public static T LoadFromXMLWithError(string xml)
        {
            using (var reader = new StringReader(xml))
                return (T)Serializer.Deserialize(reader);
        }

        public static T LoadFromXmlFile(string fileName)
        {
            try { return LoadFromXmlFileWithError(fileName); }
            catch { return default(T); }
        }

        /// <summary>
        /// The file's encoding is read from its mark or its XML declaration.
        /// </summary>
        public static T LoadFromXmlFileWithError(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
                return (T)Serializer.Deserialize(stream);
        }

        /// <summary>
        /// One line of XML, without declaration.
        /// </summary>
        public static string ToXml(T value)
        {
            var settings = new XmlWriterSettings { OmitXmlDeclaration = true };
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, settings))
                Serializer.Serialize(writer, value);
            return text.ToString();
        }

        public string ToXml()
        {
            return ToXml((T)(object)this);
        }

        /// <summary>
        /// Writes the XML on one line, in UTF-8.
        /// </summary>
        public void SaveToXmlFile(string fileName)
        {
            Save(fileName, new XmlWriterSettings { Encoding = new UTF8Encoding(false) });
        }

        /// <summary>
        /// Writes indented XML, for a file that people read and edit; UTF-8 by default.
        /// </summary>
        public void SaveToHumanXmlFile(string fileName, Encoding encoding = null)
        {
            Save(fileName, new XmlWriterSettings { Indent = true, Encoding = encoding ?? Encoding.UTF8 });
        }

        /// <summary>
        /// Writes indented XML in UTF-8 to the stream, which stays open.
        /// </summary>
        public void SaveToHumanXmlStream(Stream stream)
        {
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false), CloseOutput = false };
            using (var writer = XmlWriter.Create(stream, settings))
                Serializer.Serialize(writer, (T)(object)this);
        }

        void Save(string fileName, XmlWriterSettings settings)
        {
            using (var writer = XmlWriter.Create(fileName, settings))
                Serializer.Serialize(writer, (T)(object)this);
        }
    }
}
