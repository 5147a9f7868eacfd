using System;
using System.Security.Cryptography.X509Certificates;

namespace NetworkLayer.Utilitaires
{
    /// <summary>
    /// Lecture et description des certificats.
    /// </summary>
    public static class X509Utils
    {
        /// <summary>
        /// A certificate written in Base64 (DER), with or without the PEM lines
        /// «-----BEGIN CERTIFICATE-----».
        /// </summary>
        public static X509Certificate2 LoadFromPEM(string pem)
        {
            var base64 = new System.Text.StringBuilder();
            foreach (var line in pem.Split('\n'))
            {
                string l = line.Trim();
                if (l.StartsWith("-----"))
                    continue;
                base64.Append(l);
            }
            return new X509Certificate2(Convert.FromBase64String(base64.ToString()));
        }

        /// <summary>
        /// Host the certificate was given for (DNS name, else common name of its subject).
        /// </summary>
        public static string GetCertOwnerHost(X509Certificate2 certificate)
        {
            return certificate.GetNameInfo(X509NameType.DnsName, false);
        }

        /// <summary>
        /// Common name of the issuer.
        /// </summary>
        public static string GetCertIssuerName(X509Certificate2 certificate)
        {
            return certificate.GetNameInfo(X509NameType.SimpleName, true);
        }
    }
}
