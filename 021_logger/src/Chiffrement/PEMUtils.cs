using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace logger.Chiffrement
{
    /// <summary>
    /// Lecture des fichiers PEM (certificat X509 et clé privée RSA) et signatures RSA des chaînes
    /// échangées avec les terminaux.
    /// </summary>
    public static class PEMUtils
    {
        /// <summary>
        /// Lit un fichier PEM contenant un certificat ("CERTIFICATE") et, éventuellement, sa clé
        /// privée RSA non chiffrée ("RSA PRIVATE KEY" en PKCS#1 ou "PRIVATE KEY" en PKCS#8), dans
        /// n'importe quel ordre. La clé privée trouvée est attachée au certificat rendu.
        /// </summary>
        /// <param name="reader">Flux texte du fichier PEM</param>
        /// <returns>Le certificat, avec sa clé privée si le fichier en contient une</returns>
        public static X509Certificate2 LoadPEMCertificate(StreamReader reader)
        {
            X509Certificate2 certificat = null;
            RSAParameters? clePrivee = null;
            string bloc = null;
            StringBuilder base64 = null;
            string ligne;
            while ((ligne = reader.ReadLine()) != null)
            {
                ligne = ligne.Trim();
                if (ligne.StartsWith("-----BEGIN "))
                {
                    bloc = ligne;
                    base64 = new StringBuilder();
                }
                else if (ligne.StartsWith("-----END ") && base64 != null)
                {
                    byte[] der = Convert.FromBase64String(base64.ToString());
                    if (bloc.Contains("CERTIFICATE"))
                        certificat = new X509Certificate2(der);
                    else if (bloc.Contains("RSA PRIVATE KEY"))
                        clePrivee = LireClePKCS1(der);
                    else if (bloc.Contains("PRIVATE KEY"))
                        clePrivee = LireClePKCS8(der);
                    base64 = null;
                }
                else if (base64 != null)
                {
                    base64.Append(ligne);
                }
            }
            if (certificat == null)
                throw new InvalidDataException("Aucun certificat dans le fichier PEM");
            if (clePrivee.HasValue)
            {
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.ImportParameters(clePrivee.Value);
                // CopyWithPrivateKey rather than the PrivateKey setter, which Mono does not support.
                certificat = certificat.CopyWithPrivateKey(rsa);
            }
            return certificat;
        }

        /// <summary>
        /// Chaîne signée par un terminal : les valeurs, null valant "", jointes par le séparateur.
        /// </summary>
        public static string CalculChaineASigner(char separateur, params object[] valeurs)
        {
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < valeurs.Length; i++)
            {
                if (i > 0)
                    b.Append(separateur);
                b.Append(Convert.ToString(valeurs[i], System.Globalization.CultureInfo.InvariantCulture));
            }
            return b.ToString();
        }

        /// <summary>
        /// Vérifie une signature RSA PKCS#1 / SHA-256 du texte encodé en UTF-8.
        /// </summary>
        /// <param name="clePublique">Clé RSA de vérification</param>
        /// <param name="signature">Signature reçue</param>
        /// <param name="chaine">Texte signé</param>
        /// <param name="exceptionSiInvalide">Vrai pour lever une exception plutôt que rendre faux</param>
        public static bool Verifier(AsymmetricAlgorithm clePublique, byte[] signature, string chaine, bool exceptionSiInvalide)
        {
            bool valide = signature != null && ((RSA)clePublique).VerifyData(Encoding.UTF8.GetBytes(chaine), signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            if (!valide && exceptionSiInvalide)
                throw new CryptographicException("Signature invalide");
            return valide;
        }

        /// <summary>
        /// PrivateKeyInfo ::= SEQUENCE { version, AlgorithmIdentifier, OCTET STRING (RSAPrivateKey) }
        /// </summary>
        static RSAParameters LireClePKCS8(byte[] der)
        {
            int position = 0;
            byte[] sequence = LireElement(der, ref position, 0x30);
            position = 0;
            LireElement(sequence, ref position, 0x02);
            LireElement(sequence, ref position, 0x30);
            return LireClePKCS1(LireElement(sequence, ref position, 0x04));
        }

        /// <summary>
        /// RSAPrivateKey ::= SEQUENCE { version, n, e, d, p, q, dp, dq, qInv }. Les entiers sont
        /// ramenés aux tailles exactes qu'attend ImportParameters.
        /// </summary>
        static RSAParameters LireClePKCS1(byte[] der)
        {
            int position = 0;
            byte[] sequence = LireElement(der, ref position, 0x30);
            position = 0;
            LireElement(sequence, ref position, 0x02);
            byte[] modulus = Entier(LireElement(sequence, ref position, 0x02), 0);
            int moitie = (modulus.Length + 1) / 2;
            RSAParameters p = new RSAParameters();
            p.Modulus = modulus;
            p.Exponent = Entier(LireElement(sequence, ref position, 0x02), 0);
            p.D = Entier(LireElement(sequence, ref position, 0x02), modulus.Length);
            p.P = Entier(LireElement(sequence, ref position, 0x02), moitie);
            p.Q = Entier(LireElement(sequence, ref position, 0x02), moitie);
            p.DP = Entier(LireElement(sequence, ref position, 0x02), moitie);
            p.DQ = Entier(LireElement(sequence, ref position, 0x02), moitie);
            p.InverseQ = Entier(LireElement(sequence, ref position, 0x02), moitie);
            return p;
        }

        /// <summary>
        /// Lit un élément DER de l'étiquette attendue et rend son contenu.
        /// </summary>
        static byte[] LireElement(byte[] der, ref int position, byte etiquette)
        {
            if (der[position++] != etiquette)
                throw new InvalidDataException("Clé privée PEM mal formée");
            int longueur = der[position++];
            if (longueur > 0x80)
            {
                int octets = longueur & 0x7F;
                longueur = 0;
                while (octets-- > 0)
                    longueur = (longueur << 8) | der[position++];
            }
            byte[] contenu = new byte[longueur];
            Array.Copy(der, position, contenu, 0, longueur);
            position += longueur;
            return contenu;
        }

        /// <summary>
        /// Entier non signé big-endian sans ses zéros de tête, complété à gauche jusqu'à la taille
        /// demandée (0 : taille naturelle).
        /// </summary>
        static byte[] Entier(byte[] valeur, int taille)
        {
            int debut = 0;
            while (debut < valeur.Length - 1 && valeur[debut] == 0)
                debut++;
            int longueur = valeur.Length - debut;
            byte[] resultat = new byte[Math.Max(taille, longueur)];
            Array.Copy(valeur, debut, resultat, resultat.Length - longueur, longueur);
            return resultat;
        }
    }
}
