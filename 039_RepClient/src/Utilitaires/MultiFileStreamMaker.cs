namespace RepClient.Utilitaires
{
    /// <summary>
    /// Nom d'un envoi de plusieurs fichiers : "dossier|fichier1*fichier2*...|" (dossier relatif à la
    /// zone du service)
    /// </summary>
    public class MultiFileStreamMaker
    {
        /// <summary>
        /// Le nom désigne un envoi de plusieurs fichiers
        /// </summary>
        public static bool IsMultiFileStream(string fileName)
        {
            return fileName.IndexOf('|') >= 0;
        }
    }
}
