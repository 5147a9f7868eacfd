using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace logger.Chiffrement
{
    /// <summary>
    /// Signatures XML (XMLDSig enveloppée, RSA / SHA-256) faites avec la clé des journaux, celle
    /// qui signe la piste d'audit NF525, et PDF signés : un PDF signé porte, après son contenu, un
    /// commentaire PDF d'une ligne "%VegaSigneXML:" suivi d'un document XML signé qui donne la
    /// taille et l'empreinte SHA-256 du contenu, puis un startxref et un %%EOF repris du PDF pour
    /// que les lecteurs de PDF l'ouvrent comme avant.
    /// </summary>
    public static class VegaSigneXML
    {
        const string MarqueurPDF = "\n%VegaSigneXML:";
        const string MethodeSignature = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
        const string MethodeEmpreinte = "http://www.w3.org/2001/04/xmlenc#sha256";

        /// <summary>
        /// Les PDF sont lus octet pour octet : chaque octet devient un caractère de même valeur.
        /// </summary>
        static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

        static X509Certificate2 _Certificat;

        /// <summary>
        /// Certificat des journaux, avec sa clé privée, chargé une fois. Ses clés servent à tous
        /// les appelants : chaque usage les verrouille.
        /// </summary>
        static X509Certificate2 Certificat
        {
            get
            {
                X509Certificate2 certificat = _Certificat;
                if (certificat == null)
                    _Certificat = certificat = GestionnaireAuditNF525.ChargeCertificat();
                return certificat;
            }
        }

        /// <summary>
        /// Signe tout le document : une signature XMLDSig enveloppée est ajoutée en dernier enfant
        /// de son élément racine. Le document doit être relu avec PreserveWhitespace pour être
        /// vérifié.
        /// </summary>
        public static void Signe(XmlDocument document)
        {
            RSA cle = (RSA)Certificat.PrivateKey;
            SignedXml signature = new SignedXml(document);
            signature.SigningKey = cle;
            signature.SignedInfo.SignatureMethod = MethodeSignature;
            Reference reference = new Reference("");
            reference.DigestMethod = MethodeEmpreinte;
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signature.AddReference(reference);
            lock (cle)
            {
                signature.ComputeSignature();
            }
            document.DocumentElement.AppendChild(document.ImportNode(signature.GetXml(), true));
        }

        /// <summary>
        /// Vrai si le document porte une seule signature, enveloppée, qui couvre tout le document
        /// et que la clé des journaux vérifie.
        /// </summary>
        public static bool Verification(XmlDocument document)
        {
            XmlNodeList signatures = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (signatures.Count != 1 || signatures[0].ParentNode != document.DocumentElement)
                return false;
            SignedXml signature = new SignedXml(document);
            signature.LoadXml((XmlElement)signatures[0]);
            // Une référence vers un autre élément (URI="#...") laisserait le reste du document
            // hors de la signature.
            if (signature.SignedInfo.References.Count != 1 || ((Reference)signature.SignedInfo.References[0]).Uri != "")
                return false;
            AsymmetricAlgorithm cle = Certificat.PublicKey.Key;
            lock (cle)
            {
                return signature.CheckSignature(cle);
            }
        }

        /// <summary>
        /// Vrai si le PDF porte une signature valide de la clé des journaux et n'a pas changé
        /// depuis : même taille et même empreinte du contenu signé, rien d'ajouté après la
        /// signature. Faux aussi pour un PDF qui n'est pas signé.
        /// </summary>
        public static bool VerificationSignePDF(string fichier)
        {
            byte[] contenu = File.ReadAllBytes(fichier);
            string texte = Latin1.GetString(contenu);
            int marqueur = texte.LastIndexOf(MarqueurPDF, StringComparison.Ordinal);
            if (!texte.StartsWith("%PDF-") || marqueur < 0)
                return false;
            int debutXml = marqueur + MarqueurPDF.Length;
            int finXml = texte.IndexOf('\n', debutXml);
            if (finXml < 0 || !Regex.IsMatch(texte.Substring(finXml), @"\A\nstartxref\n\d+\n%%EOF\n\z"))
                return false;

            XmlDocument document = new XmlDocument();
            document.PreserveWhitespace = true;
            document.LoadXml(Encoding.UTF8.GetString(contenu, debutXml, finXml - debutXml));
            if (document.DocumentElement.Name != "PDFSigne" || !Verification(document))
                return false;
            return document.DocumentElement.GetAttribute("Taille") == marqueur.ToString(CultureInfo.InvariantCulture)
                && document.DocumentElement.GetAttribute("Empreinte") == Empreinte(contenu, marqueur);
        }

        /// <summary>
        /// Empreinte SHA-256, en base 64, des premiers octets donnés
        /// </summary>
        static string Empreinte(byte[] contenu, int longueur)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(contenu, 0, longueur));
            }
        }
    }
}
