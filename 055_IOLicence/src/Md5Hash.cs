using System.Security.Cryptography;
using System.Text;

namespace IOLicence
{
    /// <summary>
    /// MD5 digests, as the profiles store passwords ("_" followed by the hexadecimal digest).
    /// </summary>
    public static class Md5Hash
    {
        /// <summary>
        /// Digest of the data.
        /// </summary>
        public static byte[] Hash(byte[] data)
        {
            using (var md5 = MD5.Create())
                return md5.ComputeHash(data);
        }

        /// <summary>
        /// Digest of a text (UTF-8).
        /// </summary>
        public static byte[] Hash(string text)
        {
            return Hash(Encoding.UTF8.GetBytes(text ?? ""));
        }

        /// <summary>
        /// Digest of the data in lower-case hexadecimal (32 characters).
        /// </summary>
        public static string HexaHash(byte[] data)
        {
            var sb = new StringBuilder(32);
            foreach (byte b in Hash(data))
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
