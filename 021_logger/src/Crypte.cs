using System;
using System.Security.Cryptography;
using System.Text;

namespace logger
{
    /// <summary>
    /// Signature d'empreintes SHA-256 avec la clé des journaux (RSA PKCS#1), en base 64, et MD5.
    /// </summary>
    public static class Crypte
    {
        static RSA _Cle;

        static RSA Cle
        {
            get
            {
                RSA cle = _Cle;
                if (cle == null)
                    _Cle = cle = (RSA)GestionnaireAuditNF525.ChargeCertificat().PrivateKey;
                return cle;
            }
        }

        /// <summary>
        /// Signature, en base 64, d'une empreinte SHA-256.
        /// </summary>
        public static string SignerHash(byte[] hash)
        {
            RSA cle = Cle;
            lock (cle)
                return Convert.ToBase64String(cle.SignHash(hash, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        /// <summary>
        /// Vrai si la signature (base 64, from SignerHash) est celle de l'empreinte ; false for a
        /// signature that is not base 64.
        /// </summary>
        public static bool VerifierHash(byte[] hash, string signature)
        {
            byte[] octets;
            try
            {
                octets = Convert.FromBase64String(signature ?? "");
            }
            catch (FormatException)
            {
                return false;
            }
            RSA cle = Cle;
            lock (cle)
                return cle.VerifyHash(hash, octets, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        /// <summary>
        /// MD5 du texte en UTF-8, en hexadécimal minuscule.
        /// </summary>
        public static string BaseMd5(string texte)
        {
            using (MD5 md5 = MD5.Create())
            {
                var b = new StringBuilder();
                foreach (byte o in md5.ComputeHash(Encoding.UTF8.GetBytes(texte)))
                    b.Append(o.ToString("x2"));
                return b.ToString();
            }
        }
    }
}
