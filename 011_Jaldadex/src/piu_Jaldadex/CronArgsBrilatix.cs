using NetworkLayer.Utilitaires;
using TemplateObjet;

namespace piu_Jaldadex
{
    /// <summary>
    /// Options of the Brilatix task: where its files are fetched from and sent to (URL, mail
    /// address and subject for a mailing), the local folder, and what becomes of the files on the
    /// server once fetched.
    /// </summary>
    public class CronArgsBrilatix : SerializableXml<CronArgsBrilatix>
    {
        public VNWURL URL = new VNWURL();
        public string EmailAddress = "";
        public string EmailSubject = "";
        public bool Compression;

        /// <summary>
        /// Local folder of the files.
        /// </summary>
        public string CheminFichier = "";

        /// <summary>
        /// Files already fetched are not fetched again.
        /// </summary>
        public bool NonReTelechargement;

        /// <summary>
        /// Files are deleted from the server once fetched.
        /// </summary>
        public bool DeleteServeur;

        /// <summary>
        /// Files are kept in an archive folder once read.
        /// </summary>
        public bool Archive;

        /// <summary>
        /// Codes to fetch, one a line.
        /// </summary>
        public string ListCode = "";
    }
}
