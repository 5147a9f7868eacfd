/*
 * Writes a zip archive and records, for each entry, the SHA-256 of the bytes passed to Write. When
 * Finish runs, it appends a signed XML list of these digests as the last entry. Each PutNextEntry
 * closes the previous entry's digest and starts a new one. Finish closes the last digest, builds
 * and signs the document, then writes it with the base methods so that the signature entry is not
 * itself listed.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using logger.Chiffrement;

namespace TemplateObjet
{
    /// <summary>
    /// Archive zip signée : en fin d'archive, une entrée "signature.txt" donne l'empreinte SHA-256
    /// (base 64) du contenu de chaque entrée, dans un document XML signé par la clé des journaux
    /// (VegaSigneXML). SignedZipInputStream la vérifie.
    /// </summary>
    public class SignedZipOutputStream : ZipOutputStream
    {
        public const string SignatureEntryName = "signature.txt";

        private readonly List<KeyValuePair<string, string>> _Empreintes = new List<KeyValuePair<string, string>>();
        private string _CurrentName;
        private SHA256 _CurrentHash;
        private bool _Signed;

        public SignedZipOutputStream(Stream output, bool IsStreamOwner)
            : base(output)
        {
            this.IsStreamOwner = IsStreamOwner;
        }

        /// <summary>
        /// Declared new, not override, so an entry is hashed only when PutNextEntry is called on
        /// this type; a call through a ZipOutputStream reference skips the hashing.
        /// </summary>
        public new void PutNextEntry(ZipEntry entry)
        {
            CloseCurrentHash();
            base.PutNextEntry(entry);
            _CurrentName = entry.Name;
            _CurrentHash = SHA256.Create();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // The digest covers the uncompressed bytes as given, before the base stream compresses
            // them.
            if (_CurrentHash != null)
                _CurrentHash.TransformBlock(buffer, offset, count, null, 0);
            base.Write(buffer, offset, count);
        }

        private void CloseCurrentHash()
        {
            if (_CurrentHash == null)
                return;
            // The empty final block closes the digest; Hash is read only after it.
            _CurrentHash.TransformFinalBlock(new byte[0], 0, 0);
            _Empreintes.Add(new KeyValuePair<string, string>(_CurrentName, System.Convert.ToBase64String(_CurrentHash.Hash)));
            _CurrentHash.Dispose();
            _CurrentHash = null;
        }

        /// <summary>
        /// Writes signature.txt, then ends the archive.
        /// </summary>
        public override void Finish()
        {
            // _Signed ensures the signature entry is written only once, even if Finish is called
            // again.
            if (!_Signed)
            {
                _Signed = true;
                CloseCurrentHash();
                var document = new XmlDocument();
                // Whitespace is kept as is, because the document is signed and then stored as
                // text.
                document.PreserveWhitespace = true;
                var racine = document.CreateElement("Signature");
                foreach (var empreinte in _Empreintes)
                {
                    var fichier = document.CreateElement("Fichier");
                    fichier.SetAttribute("Nom", empreinte.Key);
                    fichier.SetAttribute("Empreinte", empreinte.Value);
                    racine.AppendChild(fichier);
                }
                document.AppendChild(racine);
                VegaSigneXML.Signe(document);
                var contenu = Encoding.UTF8.GetBytes(document.OuterXml);
                base.PutNextEntry(new ZipEntry(SignatureEntryName));
                base.Write(contenu, 0, contenu.Length);
            }
            base.Finish();
        }
    }
}
