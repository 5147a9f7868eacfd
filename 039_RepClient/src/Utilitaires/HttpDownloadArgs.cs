using System;
using System.IO;
using System.Security.Cryptography;

namespace RepClient.Utilitaires
{
    /// <summary>
    /// Téléchargement HTTP autorisé par un identifiant à usage limité dans le temps : un fichier,
    /// ou plusieurs fichiers d'un dossier envoyés en un seul flux
    /// </summary>
    public class HttpDownloadArgs
    {
        readonly DateTime _Created = DateTime.Now;

        HttpDownloadArgs(string downloadID, SymmetricAlgorithm crypto)
        {
            DownloadID = downloadID;
            Crypto = crypto;
        }

        /// <summary>Identifiant donné dans l'URL</summary>
        public string DownloadID { get; }

        /// <summary>Chiffrement du flux (null : en clair)</summary>
        public SymmetricAlgorithm Crypto { get; }

        /// <summary>Fichier à envoyer ; pour un dossier, son nom relatif à la zone</summary>
        public string FileToDownload { get; private set; }

        /// <summary>Nom proposé au client</summary>
        public string FileName { get; private set; }

        /// <summary>Taille totale à envoyer</summary>
        public long Size { get; private set; }

        /// <summary>Le fichier est compressé à l'envoi</summary>
        public bool Compress { get; private set; }

        /// <summary>Envoi de plusieurs fichiers d'un dossier</summary>
        public bool IsFolder { get; private set; }

        /// <summary>Fichiers du dossier, dans l'ordre d'envoi</summary>
        public string[] FolderFiles { get; private set; }

        /// <summary>Temps écoulé depuis la création</summary>
        public TimeSpan Age
        {
            get { return DateTime.Now - _Created; }
        }

        public static HttpDownloadArgs CreateArgsForFile(string downloadID, SymmetricAlgorithm crypto, string file, bool compress)
        {
            return new HttpDownloadArgs(downloadID, crypto)
            {
                FileToDownload = file,
                FileName = Path.GetFileName(file),
                Size = new FileInfo(file).Length,
                Compress = compress,
            };
        }

        public static HttpDownloadArgs CreateArgsForFolder(string downloadID, SymmetricAlgorithm crypto, string folder, string fileName, string[] files)
        {
            long size = 0;
            foreach (var file in files)
                size += new FileInfo(file).Length;
            return new HttpDownloadArgs(downloadID, crypto)
            {
                FileToDownload = folder,
                FileName = fileName,
                Size = size,
                IsFolder = true,
                FolderFiles = files,
            };
        }
    }
}
