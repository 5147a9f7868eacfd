// Stand-in for the arguments of EditionsSpec's data-export task (EditionsSpec.Cron.Export), whose
// engine is not part of the shipped source: where the files go and what each of them holds.
using System.Collections.Generic;
using NetworkLayer.Utilitaires;
using TemplateObjet;

namespace EditionsSpec.Cron
{
    /// <summary>
    /// Arguments de la tâche d'exportation : the exports, each one file, and where they go (a
    /// «file» URL is a folder, any other an FTP server).
    /// </summary>
    public class ExportCronArgs : SerializableXml<ExportCronArgs>
    {
        public VNWURL FTP_URL = new VNWURL();

        /// <summary>
        /// Files compressed with gzip (name ending in «.csv.gz»)
        /// </summary>
        public bool Compression = true;

        public List<ExportItem> Exports = new List<ExportItem>();
    }
}
