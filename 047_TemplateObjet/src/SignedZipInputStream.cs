using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using logger.Chiffrement;

namespace TemplateObjet
{
    /// <summary>
    /// Lecture d'une archive écrite par SignedZipOutputStream, avec la vérification de sa
    /// signature.
    /// </summary>
    public class SignedZipInputStream : ZipInputStream
    {
        private readonly Dictionary<string, bool> _Integrites = new Dictionary<string, bool>();

        public SignedZipInputStream(Stream input)
            : base(input)
        {
        }

        /// <summary>
        /// Reads the whole archive: true when signature.txt is signed by the journal key and every
        /// entry it lists is present with the same content, and no other entry exists.
        /// ObtientIntegrites then gives the detail.
        /// </summary>
        public bool VerifierArchive(ProgressTraitment tt)
        {
            _Integrites.Clear();
            var empreintes = new Dictionary<string, string>();
            XmlDocument signature = null;
            ZipEntry entry;
            var buffer = new byte[128 * 1024];
            while ((entry = GetNextEntry()) != null)
            {
                tt.CancelCheck();
                if (entry.Name == SignedZipOutputStream.SignatureEntryName)
                {
                    var contenu = new MemoryStream();
                    CopyTo(contenu);
                    signature = new XmlDocument();
                    signature.PreserveWhitespace = true;
                    try
                    {
                        signature.LoadXml(Encoding.UTF8.GetString(contenu.ToArray()));
                    }
                    catch (XmlException)
                    {
                        signature = null;
                    }
                    continue;
                }
                using (var sha = SHA256.Create())
                {
                    int lu;
                    while ((lu = Read(buffer, 0, buffer.Length)) > 0)
                        sha.TransformBlock(buffer, 0, lu, null, 0);
                    sha.TransformFinalBlock(buffer, 0, 0);
                    empreintes[entry.Name] = Convert.ToBase64String(sha.Hash);
                }
            }

            if (signature == null || signature.DocumentElement == null || !VegaSigneXML.Verification(signature))
                return false;
            var signes = new HashSet<string>();
            foreach (XmlElement fichier in signature.DocumentElement.GetElementsByTagName("Fichier"))
            {
                var nom = fichier.GetAttribute("Nom");
                string empreinte;
                signes.Add(nom);
                _Integrites[nom] = empreintes.TryGetValue(nom, out empreinte) && empreinte == fichier.GetAttribute("Empreinte");
            }
            // "*": entries that the signature does not list
            if (empreintes.Keys.Any(k => !signes.Contains(k)))
                _Integrites["*"] = false;
            return _Integrites.Values.All(v => v);
        }

        /// <summary>
        /// Names checked by VerifierArchive whose result is Valides (with false: the entries
        /// altered or missing, "*" for entries the signature does not list); empty when
        /// signature.txt is missing or its signature is wrong.
        /// </summary>
        public List<string> ObtientIntegrites(bool Valides)
        {
            return _Integrites.Where(i => i.Value == Valides).Select(i => i.Key).ToList();
        }
    }
}
