/*
 * Request body for the database sync endpoint; it carries no options.
 */
using RepDaemon.Utilitaires;
using System.ComponentModel;

namespace RepDaemon.Replication.Api.Models
{
    [Description("Options de synchronisation")]
    public class BddSyncOptions
    {
    }
}
