// Stand-in for the message of the analysis task of the ManagedReports report engine
// (ManagedReports.Cron), whose engine is not part of the shipped source.
using System.Collections.Generic;

namespace ManagedReports.Cron
{
    /// <summary>
    /// Message qui porte l'analyse : its subject and text, the profiles it goes to, and the name
    /// of the attached files (their extension added).
    /// </summary>
    public class MReportMessage
    {
        public string Subject = "";

        /// <summary>
        /// Texte du message, en texte simple
        /// </summary>
        public string Body = "";

        /// <summary>
        /// Numéros des profils destinataires
        /// </summary>
        public List<string> Destinataires = new List<string>();

        public string AttachmentName = "analyse";
    }
}
