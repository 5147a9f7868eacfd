using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace logger
{
    /// <summary>
    /// Tient la piste d'audit NF525 d'un NUR dans un dossier : un fichier par jour,
    /// dossier/aaaa/audit-nf525-aaaaMMjj-NURn.log, lignes au format de LigneAuditNF525, signées avec
    /// la clé des journaux et chaînées depuis la dernière ligne lisible déjà présente dans le dossier.
    /// Chaque ligne est écrite sur le disque avant que NewEvent soit levé.
    /// </summary>
    public class GestionnaireAuditNF525 : IGestionnaireAuditNF525
    {
        readonly int _NUR;
        readonly string _Dossier;
        readonly RSA _ClePrivee;
        readonly object _Sync = new object();

        StreamWriter _Flux;
        string _Fichier;
        int _DernierID;
        string _DerniereSignature = "";

        /// <summary>
        /// Levé après l'écriture de chaque opération sur la piste
        /// </summary>
        public event EventHandler NewEvent;

        /// <param name="nur">NUR qui écrit la piste, repris dans le nom des fichiers</param>
        /// <param name="path">Dossier de la piste</param>
        public GestionnaireAuditNF525(int nur, string path)
        {
            _NUR = nur;
            _Dossier = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            _ClePrivee = (RSA)ChargeCertificat().PrivateKey;
            LigneAuditNF525 derniere = LecteurPisteAuditNF525.DerniereLigne(LecteurPisteAuditNF525.Fichiers(_Dossier));
            if (derniere != null)
            {
                _DernierID = derniere.ID;
                _DerniereSignature = derniere.Signature;
            }
        }

        /// <summary>
        /// Certificat des journaux, avec sa clé privée (ressource logger.Keys.logs.key)
        /// </summary>
        internal static X509Certificate2 ChargeCertificat()
        {
            using (StreamReader lecteur = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("logger.Keys.logs.key")))
            {
                return Chiffrement.PEMUtils.LoadPEMCertificate(lecteur);
            }
        }

        public void EnregistrementPiste(OperationAuditNF525 operation, string descriptif, string utilisateur, string terminal, string informations, string notes)
        {
            lock (_Sync)
            {
                DateTimeOffset maintenant = DateTimeOffset.Now;
                string fichier = Path.Combine(_Dossier, maintenant.ToString("yyyy", CultureInfo.InvariantCulture),
                    string.Format(CultureInfo.InvariantCulture, "{0}{1:yyyyMMdd}-NUR{2}.log", LecteurPisteAuditNF525.PrefixeFichier, maintenant, _NUR));
                if (fichier != _Fichier)
                {
                    Close();
                    Directory.CreateDirectory(Path.GetDirectoryName(fichier));
                    _Flux = new StreamWriter(File.Open(fichier, FileMode.Append, FileAccess.Write, FileShare.Read), LigneAuditNF525.Encodage);
                    _Fichier = fichier;
                }
                string texte = LigneAuditNF525.Compose(_DernierID + 1, maintenant, operation, utilisateur, terminal, descriptif, informations, notes, _DerniereSignature);
                string signature = Convert.ToBase64String(_ClePrivee.SignData(LigneAuditNF525.Encodage.GetBytes(texte), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
                _Flux.Write(texte + "\t" + signature + "\n");
                _Flux.Flush();
                _DernierID++;
                _DerniereSignature = signature;
            }
            EventHandler evenement = NewEvent;
            if (evenement != null)
                evenement(this, EventArgs.Empty);
        }

        /// <summary>
        /// La piste d'un autre NUR est celle que ses envois ont constituée dans le dossier voisin
        /// nommé par son numéro.
        /// </summary>
        public void Extraction(Action<Stream> traitement, bool verrouiller, int nur, DateTime? debut, DateTime? fin)
        {
            string dossier = (nur == -1 || nur == _NUR) ? _Dossier : Path.Combine(Path.GetDirectoryName(_Dossier), nur.ToString(CultureInfo.InvariantCulture));
            if (verrouiller)
            {
                lock (_Sync)
                {
                    Lecture(traitement, dossier, debut, fin);
                }
            }
            else
            {
                Lecture(traitement, dossier, debut, fin);
            }
        }

        static void Lecture(Action<Stream> traitement, string dossier, DateTime? debut, DateTime? fin)
        {
            using (LecteurPisteAuditNF525 piste = new LecteurPisteAuditNF525(dossier, debut, fin))
            {
                traitement(piste);
            }
        }

        public void Close()
        {
            lock (_Sync)
            {
                if (_Flux != null)
                {
                    _Flux.Dispose();
                    _Flux = null;
                    _Fichier = null;
                }
            }
        }
    }
}
