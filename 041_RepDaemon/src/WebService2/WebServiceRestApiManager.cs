/*
 * Checks REST API session-opening requests against application access records. The daemon must be
 * ready and its database pool connected, otherwise the request gets 503. The access is then loaded
 * by uid and secret and turned into an API session when it is not suspended and its scope rules
 * match. Requests that reach the end report the remote address to the server guard, as a failure
 * when no session was built and as a success otherwise.
 */
using EmbeddedHttpServer;
using System;
using System.Net;
using System.Threading.Tasks;
using TemplateObjet;
using WebServiceCore.RestApi;
using norroZo.Core;
using EmbeddedHttpServer.Core;
using RepGestionBase;
using RepCommon;

namespace RepDaemon.WebService2
{
    /// Gérer la session depuis la table des accès applications.
    internal class WebServiceRestApiManager : RestAPIManager
    {
        /// <summary>
        /// Kept so the handler can reach the server's Guard once authentication has been decided.
        /// </summary>
        private HttpServer _HttpServer;

        /// Construire un handler de requêtes.
        public WebServiceRestApiManager(HttpServer httpServer, RepDaemon daemon) : base(httpServer, daemon, "rest-api" )
        {
            _HttpServer = httpServer;
        }

        protected override async Task<WebServiceCore.RestApi.RestApiResult<WebSession>> OnSessionOpenRequiredAsync( ProgressTraitment tt, HttpResponse lnk, string sessionUid, string sessionSecret )
        {
            WebServiceSession session = null;

            if (session == null)
            {
                RepDaemon daemon = Service as RepDaemon;

                using (ContexteReplicateur ctx = daemon.CreateContext(tt))
                {
                    // Checked before the access lookup, so maintenance returns 503 rather than
                    // counting as a failed login; this early return also skips the guard.
                    if( !daemon.IsReady || !ctx.Pool.Connected )
                    {
                        return new WebServiceCore.RestApi.RestApiResult( HttpStatusCode.ServiceUnavailable, "Base de données en cours de maintenance" );
                    }

                    // Note: résultat nullable
                    MetierAppAccess access = await Task.Run( () => MetierAppAccess.LoadFromGuidAndSecret( ctx, sessionUid, sessionSecret ) ).ConfigureAwait( false );
                    // Null means no access matches the uid and secret pair, so session stays null
                    // and the guard records a failure.
                    if (access != null)
                    {
                        if( access.GetAppAccessSuspended() )
                        {
                            // Returns before the guard, so a suspended access is counted neither
                            // as a failure nor as a success.
                            return null;
                        }

                        // A root-only access gives a session only when the context is TLR;
                        // otherwise session stays null and a failure is recorded.
                        if (access.IsOnlyRoot)
                        {
                            // Accès API restreint aux TLR pour API serveur
                            if( ctx.IsTLR)
                            {
                                session = new WebServiceSessionApi( daemon, access );
                            }
                        }
                        else if( !access.IsValidOnlyOnOwnRep || access.GetAppAccessNoRepReplicateur().ToString() == daemon.Env.NoReplicateur )
                        {
                            // An access limited to its own replicator matches when its replicator
                            // number, as a string, equals the daemon's: number 12 only matches
                            // NoReplicateur "12".
                            session = new WebServiceSessionApi( daemon, access );
                        }
                    }
                }
            }

            // gestion anti-bruteforce
            if( session == null )
            {
                // Failures are counted per remote IP address, not per uid.
                _HttpServer.Guard.AddFail(lnk.Request.RemoteEndpoint.Address);
            }
            else
            {
                _HttpServer.Guard.AddSuccess(lnk.Request.RemoteEndpoint.Address);
            }

            return session;
        }
    }
}
