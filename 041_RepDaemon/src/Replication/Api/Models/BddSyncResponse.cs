/*
 * Response of the database sync endpoint: the archive path, made relative to the zone path and
 * written with forward slashes.
 */
using RepDaemon.Utilitaires;
using RepGestionBase;
using RepGestionBase.Utilitaire;
using System.ComponentModel;
using WebServiceCore.RestApi;

namespace RepDaemon.Replication.Api.Models
{
    [Description("Réponse de demande de synchronisation")]
    public class BddSyncResponse
    {
        [Description("Url de l'archive à télécharger")]
        public string ArchiveName
        {
            get;
            set;
        }
    }
}
