using NetworkLayer.Utilitaires;
using RepGestionBase.Utilitaire.TacheCron;
using TemplateObjet;

namespace CronDesigner.LocalControls
{
    /// <summary>
    /// What a report task produces and where it sends it, as CronReportConfig edits it: the
    /// rows' filter, the file formats, and the delivery (method, address, file name, mail).
    /// </summary>
    public class CronReportOptions : SerializableXml<CronReportOptions>
    {
        /// <summary>
        /// Tables the filter applies to ("FROM planguelte").
        /// </summary>
        public string FilterQuery = "";

        /// <summary>
        /// Filter of the rows, as XML ("" for all rows).
        /// </summary>
        public string Filter = "";

        public bool PDF = true;
        public bool CSV;

        public SendWorkMethods Method = SendWorkMethods.Email;

        /// <summary>
        /// Delivery address: "file" with the folder as path, an FTP server, "email(s)" with the
        /// SMTP server and the sender as path, or "imsg".
        /// </summary>
        public VNWURL URL = new VNWURL();

        public string Filename = "";
        public string Email = "";
        public string Subject = "";
        public string Destinataires = "";
        public bool Compression;
    }
}
