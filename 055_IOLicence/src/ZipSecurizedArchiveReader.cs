using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using LoadResources;

namespace IOLicence
{
    /// <summary>
    /// Reads a ZipSecurizedArchive: its files are expanded only when the list of their digests is
    /// signed by one of the keys given and every file matches its digest. With no key (the
    /// publisher's key is not present here) every archive is refused.
    /// </summary>
    public class ZipSecurizedArchiveReader : IDisposable
    {
        readonly Dictionary<string, byte[]> _Files = new Dictionary<string, byte[]>();

        /// <summary>
        /// Reads and checks the archive; throws (LException) when it is not sealed by one of the
        /// keys, or when a file does not match its digest.
        /// </summary>
        public ZipSecurizedArchiveReader(Stream input, RSACryptoServiceProvider[] keys)
        {
            var usableKeys = (keys ?? new RSACryptoServiceProvider[0]).Where(k => k != null).ToArray();
            if (usableKeys.Length == 0)
                throw new LException("L'archive ne peut être vérifiée : la clé de l'éditeur n'est pas présente");

            string signature = null;
            using (var zip = new ZipInputStream(input) { IsStreamOwner = false })
            {
                ZipEntry entry;
                while ((entry = zip.GetNextEntry()) != null)
                {
                    if (!entry.IsFile)
                        continue;
                    using (var mem = new MemoryStream())
                    {
                        zip.CopyTo(mem);
                        if (entry.Name == ZipSecurizedArchive.SignatureEntry)
                            signature = Encoding.UTF8.GetString(mem.ToArray());
                        else
                            _Files[entry.Name] = mem.ToArray();
                    }
                }
            }
            if (signature == null)
                throw new LException("L'archive n'est pas scellée par l'éditeur");

            int end = signature.LastIndexOf('\n') + 1;
            string list = signature.Substring(0, end);
            byte[] sign = Convert.FromBase64String(signature.Substring(end));
            byte[] listBytes = Encoding.UTF8.GetBytes(list);
            if (!usableKeys.Any(k => k.VerifyData(listBytes, SHA512.Create(), sign)))
                throw new LException("Le sceau de l'archive n'est pas celui de l'éditeur");

            var digests = new Dictionary<string, string>();
            foreach (var line in list.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = line.Split('\t');
                digests[parts[0]] = parts[1];
            }
            foreach (var file in _Files)
            {
                string digest;
                if (!digests.TryGetValue(file.Key, out digest) || digest != ZipSecurizedArchive.Digest(file.Value))
                    throw new LException("Le fichier «{0}» de l'archive ne correspond pas à son sceau", file.Key);
            }
            if (digests.Keys.Any(name => !_Files.ContainsKey(name)))
                throw new LException("L'archive est incomplète");
        }

        /// <summary>
        /// Writes the files of the archive into the folder.
        /// </summary>
        public void ExpandTo(string folder)
        {
            foreach (var file in _Files)
            {
                string target = Path.Combine(folder, file.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.WriteAllBytes(target, file.Value);
            }
        }

        public void Dispose()
        {
            _Files.Clear();
        }
    }
}
