using System;
using System.Security.Cryptography;
using System.Text;

namespace NetworkLayer.Utilitaires
{
    /// <summary>
    /// Défis d'identification.
    /// <para>By key pair: the challenge is a random value crypted with the public key (RSA,
    /// PKCS#1 v1.5, in Base64); only the holder of the private key can give back the value
    /// (in Base64).</para>
    /// <para>By shared secret: the response is the MD5, in lowercase hexadecimal, of the UTF-8
    /// text challenge + secret.</para>
    /// </summary>
    public static class VNWAuthChallengeResponse
    {
        const int ChallengeSize = 32;

        /// <summary>
        /// Makes a challenge for the holder of the private key matching publicKey, and the
        /// response expected from it.
        /// </summary>
        public static void GenerateChallenge(RSACryptoServiceProvider publicKey, ref string challenge, ref string response)
        {
            var value = new byte[ChallengeSize];
            using (var random = new RNGCryptoServiceProvider())
                random.GetBytes(value);
            challenge = Convert.ToBase64String(publicKey.Encrypt(value, false));
            response = Convert.ToBase64String(value);
        }

        /// <summary>
        /// The response to a challenge made with the public key of privateKey.
        /// </summary>
        public static string ResolveChallenge(RSACryptoServiceProvider privateKey, string challenge)
        {
            return Convert.ToBase64String(privateKey.Decrypt(Convert.FromBase64String(challenge), false));
        }

        /// <summary>
        /// The response to a challenge for someone who knows the secret.
        /// </summary>
        public static string GetResponse(string secret, string challenge)
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(challenge + secret));
                var hex = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                    hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }
    }
}
