/*
 * Declares the handler signature for log events, which pass the emitting RepDaemon along with the
 * LogLine it produced.
 */
using System.Data.Common;


using Npgsql;

using logger;
using LoadResources;
using NetworkLayer;
using NetworkLayer.Comm;
using TemplateObjet;
using Parametre;
using RepClient;

using RepDaemon.Utilitaires;
using RepDaemon.Utilitaires.AdConsole;

namespace RepDaemon
{
    public delegate void RepDaemonLogEventHandler(RepDaemon Sender, LogLine Msg);
}
