using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace logger
{
    /// <summary>
    /// Une ligne de la piste d'audit NF525. Format : dix champs séparés par des tabulations,
    /// ID, horodatage, code de l'opération, utilisateur, terminal, descriptif, informations,
    /// notes, signature de la ligne précédente (vide en tête de piste) et signature. La signature
    /// est un RSA PKCS#1 / SHA-256 du texte UTF-8 de la ligne jusqu'à sa dernière tabulation : elle
    /// couvre donc la signature précédente, ce qui chaîne les lignes. Dans les textes, \, tabulation
    /// et sauts de ligne sont écrits \\, \t, \r et \n.
    /// </summary>
    public class LigneAuditNF525
    {
        internal const string FormatHorodatage = "yyyy-MM-ddTHH:mm:ss.fffzzz";

        /// <summary>
        /// Encodage des fichiers de la piste, sans marque d'ordre : les fichiers sont lus bout à bout.
        /// </summary>
        internal static readonly Encoding Encodage = new UTF8Encoding(false);

        static RSA _ClePublique;

        public readonly int ID;
        public readonly DateTime Horodatage;
        public readonly OperationAuditNF525 Operation;
        public readonly string Utilisateur;
        public readonly string Terminal;
        public readonly string Descriptif;
        public readonly string Informations;
        public readonly string Notes;
        /// <summary>
        /// Vrai si la ligne suit une ligne précédente, dont DerniereSignature est la signature ;
        /// faux en tête de piste.
        /// </summary>
        public readonly bool ReportSignature;
        public readonly string DerniereSignature;
        public readonly string Signature;

        /// <summary>
        /// La ligne telle qu'elle figure dans la piste
        /// </summary>
        internal readonly string Ligne;

        /// <summary>
        /// Lit une ligne de la piste ; FormatException si elle n'a pas le format d'une ligne d'audit.
        /// </summary>
        public LigneAuditNF525(string ligne)
        {
            string[] champs = ligne.Split('\t');
            if (champs.Length != 10)
                throw new FormatException("La ligne n'est pas une ligne de la piste d'audit NF525");
            Ligne = ligne;
            ID = int.Parse(champs[0], CultureInfo.InvariantCulture);
            Horodatage = DateTimeOffset.ParseExact(champs[1], FormatHorodatage, CultureInfo.InvariantCulture).LocalDateTime;
            Operation = (OperationAuditNF525)Enum.Parse(typeof(OperationAuditNF525), champs[2]);
            Utilisateur = Restaure(champs[3]);
            Terminal = Restaure(champs[4]);
            Descriptif = Restaure(champs[5]);
            Informations = Restaure(champs[6]);
            Notes = Restaure(champs[7]);
            DerniereSignature = champs[8];
            ReportSignature = DerniereSignature != "";
            Signature = champs[9];
        }

        /// <summary>
        /// Vérifie la signature de la ligne avec la clé publique des journaux.
        /// </summary>
        public bool VerifierSignature()
        {
            RSA cle = _ClePublique;
            if (cle == null)
                _ClePublique = cle = (RSA)GestionnaireAuditNF525.ChargeCertificat().PublicKey.Key;
            byte[] signature;
            try
            {
                signature = Convert.FromBase64String(Signature);
            }
            catch (FormatException)
            {
                return false;
            }
            lock (cle)
            {
                return cle.VerifyData(Encodage.GetBytes(Ligne.Substring(0, Ligne.LastIndexOf('\t'))), signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

        /// <summary>
        /// Texte d'une nouvelle ligne, sans sa signature.
        /// </summary>
        internal static string Compose(int id, DateTimeOffset horodatage, OperationAuditNF525 operation, string utilisateur, string terminal, string descriptif, string informations, string notes, string derniereSignature)
        {
            return string.Join("\t", id.ToString(CultureInfo.InvariantCulture), horodatage.ToString(FormatHorodatage, CultureInfo.InvariantCulture),
                ((int)operation).ToString(CultureInfo.InvariantCulture), Echappe(utilisateur), Echappe(terminal), Echappe(descriptif), Echappe(informations),
                Echappe(notes), derniereSignature);
        }

        static string Echappe(string texte)
        {
            return (texte ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        static string Restaure(string texte)
        {
            StringBuilder b = new StringBuilder(texte.Length);
            for (int i = 0; i < texte.Length; i++)
            {
                char c = texte[i];
                if (c == '\\' && i + 1 < texte.Length)
                {
                    c = texte[++i];
                    if (c == 't')
                        c = '\t';
                    else if (c == 'r')
                        c = '\r';
                    else if (c == 'n')
                        c = '\n';
                }
                b.Append(c);
            }
            return b.ToString();
        }
    }
}
