using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using LoadResources;
using TemplateObjet;

namespace IOLicence.Distribution
{
    /// <summary>
    /// Fichier de distribution : data the publisher hands out with its program (export
    /// definitions, report elements), as XML, «&lt;DistributionFile&gt;&lt;Data&gt;…T…&lt;/Data&gt;&lt;Signature&gt;…&lt;/Signature&gt;&lt;/DistributionFile&gt;».
    /// The seal is the publisher's RSA signature (SHA-512, base64) of the UTF-8 text of the T
    /// element written without formatting; only the publisher's private key makes it.
    /// </summary>
    public class DistributionFile<T> where T : SerializableXml<T>
    {
        /// <summary>
        /// Données du fichier
        /// </summary>
        public T Data { get; private set; }

        /// <summary>
        /// Reads the file; its seal must be that of one of the keys given. With no key at all the
        /// seal is not looked at: the program reads so the files it carries in its own resources.
        /// Throws (LException) when the file is unreadable or when no key given (null ones do not
        /// count) checks its seal.
        /// </summary>
        public static DistributionFile<T> ImportFromXml(Stream stream, RSACryptoServiceProvider[] keys)
        {
            XElement root = XDocument.Load(stream).Root;
            XElement data = root.Name == "DistributionFile" ? root.Element("Data")?.Elements().FirstOrDefault() : null;
            if (data == null)
                throw new LException("Le fichier de distribution est illisible");
            string dataXml = data.ToString(SaveOptions.DisableFormatting);

            if (keys != null && keys.Length > 0)
            {
                var usableKeys = keys.Where(k => k != null).ToArray();
                if (usableKeys.Length == 0)
                    throw new LException("Le fichier de distribution ne peut être vérifié : la clé de l'éditeur n'est pas présente");
                string signature = (string)root.Element("Signature");
                if (string.IsNullOrEmpty(signature))
                    throw new LException("Le fichier de distribution n'est pas scellé par l'éditeur");
                byte[] sign = Convert.FromBase64String(signature);
                byte[] content = Encoding.UTF8.GetBytes(dataXml);
                if (!usableKeys.Any(k => k.VerifyData(content, SHA512.Create(), sign)))
                    throw new LException("Le sceau du fichier de distribution n'est pas celui de l'éditeur");
            }

            return new DistributionFile<T> { Data = SerializableXml<T>.LoadFromXMLWithError(dataXml) };
        }

        /// <summary>
        /// Reads a file sealed by the publisher (the standard authority), checked with its public
        /// key. That key is not present here: every file is refused.
        /// </summary>
        public static DistributionFile<T> ImportFromStdAuthArchiveXml(Stream stream)
        {
            return ImportFromXml(stream, new[] { IOLicence.ZALVARENPublicKey });
        }
    }
}
