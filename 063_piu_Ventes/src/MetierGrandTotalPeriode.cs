using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using logger.Chiffrement;

namespace piu_Ventes
{
    /// <summary>
    /// Grands totaux d'une période (jour, mois, exercice) et leur archive fiscale : un zip
    /// (ArchiveAAAAMMJJ-NURn.zip et semblables, que le service envoie à son superviseur) qui
    /// contient les fichiers de la période et "signature.xml", la liste de ces fichiers avec leur
    /// taille et leur empreinte SHA-256, signée par VegaSigneXML avec la clé des journaux.
    /// </summary>
    public class MetierGrandTotalPeriode
    {
        /// <summary>
        /// Nom, dans l'archive, de la liste signée des fichiers
        /// </summary>
        internal const string FichierSignature = "signature.xml";

        /// <summary>
        /// Vrai si l'archive fiscale est intègre : sa liste est signée par la clé des journaux et
        /// l'archive contient exactement les fichiers listés, avec leurs tailles et leurs
        /// empreintes. Une archive illisible lève son exception.
        /// </summary>
        public static bool VerificationGrandTotalPeriode(string archive)
        {
            Dictionary<string, byte[]> contenus = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            using (ZipFile zip = new ZipFile(archive))
            {
                foreach (ZipEntry entree in zip)
                {
                    if (!entree.IsFile)
                        continue;
                    // Un nom en double laisserait un des deux fichiers hors de la vérification.
                    if (contenus.ContainsKey(entree.Name))
                        return false;
                    using (Stream flux = zip.GetInputStream(entree))
                    using (MemoryStream copie = new MemoryStream())
                    {
                        flux.CopyTo(copie);
                        contenus.Add(entree.Name, copie.ToArray());
                    }
                }
            }

            byte[] signature;
            if (!contenus.TryGetValue(FichierSignature, out signature))
                return false;
            XmlDocument liste = new XmlDocument();
            liste.PreserveWhitespace = true;
            using (MemoryStream flux = new MemoryStream(signature))
            {
                liste.Load(flux);
            }
            if (liste.DocumentElement.Name != "ArchiveFiscale" || !VegaSigneXML.Verification(liste))
                return false;

            // Chaque fichier de l'archive, hors la liste, doit y figurer une fois.
            HashSet<string> verifies = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { FichierSignature };
            foreach (XmlElement element in liste.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Fichier"))
            {
                byte[] contenu;
                string nom = element.GetAttribute("Nom");
                if (!verifies.Add(nom) || !contenus.TryGetValue(nom, out contenu))
                    return false;
                if (element.GetAttribute("Taille") != contenu.Length.ToString(CultureInfo.InvariantCulture) || element.GetAttribute("Empreinte") != Empreinte(contenu))
                    return false;
            }
            return verifies.Count == contenus.Count;
        }

        static string Empreinte(byte[] contenu)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(contenu));
            }
        }
    }
}
