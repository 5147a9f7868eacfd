using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace IOLicence
{
    /// <summary>
    /// Zip archive whose content the publisher seals: beside the files, an entry «SIGNATURE»
    /// holds, for each file, its name and its SHA-512 digest, and the RSA signature of that list
    /// made with the publisher's private key. Without that key (as here) the archive is written
    /// unsealed, and no ZipSecurizedArchiveReader will expand it.
    /// </summary>
    public class ZipSecurizedArchive : IDisposable
    {
        /// <summary>
        /// Name of the entry that holds the list of digests and its signature.
        /// </summary>
        public const string SignatureEntry = "SIGNATURE";

        readonly ZipOutputStream _Zip;
        readonly StringBuilder _Digests = new StringBuilder();

        /// <summary>
        /// Password of the entries; null: none.
        /// </summary>
        public string Password
        {
            get { return _Zip.Password; }
            set { _Zip.Password = value; }
        }

        /// <summary>
        /// Writes the archive into the stream, which stays open.
        /// </summary>
        public ZipSecurizedArchive(Stream output)
        {
            _Zip = new ZipOutputStream(output) { IsStreamOwner = false };
        }

        /// <summary>
        /// Adds a file under the given name.
        /// </summary>
        public void AddFile(string fileName, string entryName)
        {
            byte[] data = File.ReadAllBytes(fileName);
            _Zip.PutNextEntry(new ZipEntry(ZipEntry.CleanName(entryName)) { DateTime = File.GetLastWriteTime(fileName), Size = data.Length });
            _Zip.Write(data, 0, data.Length);
            _Zip.CloseEntry();
            _Digests.Append(ZipEntry.CleanName(entryName)).Append('\t').Append(Digest(data)).Append('\n');
        }

        internal static string Digest(byte[] data)
        {
            using (var sha = SHA512.Create())
                return Convert.ToBase64String(sha.ComputeHash(data));
        }

        /// <summary>
        /// Seals the archive (when the publisher's private key is present) and ends it.
        /// </summary>
        public void Dispose()
        {
            var key = IOLicence.ZALVARENPrivateKey;
            if (key != null)
            {
                byte[] list = Encoding.UTF8.GetBytes(_Digests.ToString());
                byte[] content = Encoding.UTF8.GetBytes(_Digests.ToString() + Convert.ToBase64String(key.SignData(list, SHA512.Create())));
                _Zip.PutNextEntry(new ZipEntry(SignatureEntry) { Size = content.Length });
                _Zip.Write(content, 0, content.Length);
                _Zip.CloseEntry();
            }
            _Zip.Finish();
            _Zip.Dispose();
        }
    }
}
