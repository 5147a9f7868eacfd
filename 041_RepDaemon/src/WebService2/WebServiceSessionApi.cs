/*
 * A REST session backed by an application access record. The constructor uses the access GUID as
 * the connect name and "__" plus the GUID as the session ID, with a four-hour idle limit.
 * CollectEnvironmentAsync reloads the access from cache and drops or refuses the session when the
 * record is gone, quarantined or suspended. Otherwise it refreshes the rights, name and options,
 * records the replicator in use, applies the isolated/test mode rules and sets the response
 * headers.
 */
using RepCommon;
using norroZo.Core;
using norroZo.Right;
using TemplateObjet;
using RepGestionBase;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using WebServiceCore.RestApi;
using EmbeddedHttpServer.Core;
using EmbeddedHttpServer.Utils;
using IOLicence;

namespace RepDaemon.WebService2
{
    /// Session d'accès à partir de la table des accès d'applications.
    public class WebServiceSessionApi : WebServiceSession
    {
        /// <summary>
        /// Daemon used for readiness, isolation state and context creation.
        /// </summary>
        private RepDaemon _Service;

        /// Objet d'accès applicatif
        private MetierAppAccess _Access;
        public MetierAppAccess Access { get { return _Access; } }

        public override string NoProfil
        {
            get
            {
                long noProfil = _Access.GetAppAccessNoProfil();
                // Profile number 0 means none: 0 gives null, 37 gives "37".
                return (noProfil == 0) ? null : ( noProfil.ToString() );
            }
        }


        /// <summary>Construire une session reposant d'abord sur l'accès applicatif</summary>
        /// <param name="service">service/daemon d'exécution.</param>
        /// <param name="app">Informations applicatives</param>
        public WebServiceSessionApi(RepDaemon service, MetierAppAccess app ) : base( app.GetAppAccessGuid(), "__" + app.GetAppAccessGuid(), TimeSpan.FromHours(4) )
        {
            // Initial name; CollectEnvironmentAsync replaces it when the access record changes.
            SessionName = app.GetAppAccessTitle();
            _Service = service;
            _Access = app;
        }

        /// Identifiant unifié de session (par accès applicatif).
        public override string GetUnifiedID()
        {
            // ID is "__" plus the GUID, so Substring(2) drops the prefix: GUID "abc" gives
            // "api:abc".
            return "api:" + ID.Substring(2);
        }

        /// Listeur des messages d'exécution.
        public override void SetLogInformation( logger.ULog logs )
        {
            base.SetLogInformation(logs);
            // Tags logs with the access number, or 0 when no access is set.
            logs.SetInformation( null, _Access?.GetAppAccessNo() ?? 0, null, 0, null );
        }

        public override bool CheckIdentity(string secret)
        {
            // Secret verification is delegated to the access record.
            return _Access.CheckSecret( secret );
        }

        public override async Task<( HttpStatusCode code, RestApiError err )> CollectEnvironmentAsync( ProgressTraitment pgLoad, HttpResponse response )
        {
            if( ! _Service.IsReady )
            {
                return ( HttpStatusCode.ServiceUnavailable, null );
            }

            using ( ContexteReplicateur ctx = await _Service.CreateContextAsync( pgLoad ).ConfigureAwait( false ) )
            {
                // Readiness is checked again after the await; when the pool is disconnected, the
                // refresh and replicator tracking are skipped, but the mode checks below still run
                // on the cached access.
                if( _Service.IsReady && _Service.SqlPool.Connected )
                {
                    // actualisation au plus tôt
                    MetierAppAccess appAccessRefreshed = await MetierAppAccess.GetCacheApp(ctx.CacheStore).FetchAsync( ctx, _Access.GetAppAccessNo() ).ConfigureAwait(false) ;
                    // Reference comparison: the same cached object skips the refresh.
                    if ( appAccessRefreshed != _Access )
                    {
                        if( appAccessRefreshed == null || appAccessRefreshed.GetAppAccessQuarantaine() )
                        {
                            // A missing or quarantined access destroys the session, while
                            // suspension only refuses this request.
                            response.Request.HttpServer.SessionsManager.DestroySession(this);
                            return ( HttpStatusCode.Unauthorized, new RestApiError( "Accès invalidé" ) );
                        }

                        if ( appAccessRefreshed.GetAppAccessSuspended() )
                        {
                            return (HttpStatusCode.Unauthorized, new RestApiError("Accès temporairement suspendu" ));
                        }

                        _GrantedApi = appAccessRefreshed.GrantedApi;
                        SessionName = appAccessRefreshed.GetAppAccessTitle();
                        // Rights are fetched with the profile number as a string key.
                        Rights rights = await MetierParametreRight.GetCacheRights(ctx.CacheStore).FetchAsync(ctx, appAccessRefreshed.GetAppAccessNoProfil().ToString()).ConfigureAwait(false);
                        _Rights = rights;
                        foreach( KeyValuePair<string,IAppConfig> kv in appAccessRefreshed.GetAppAccessOptions() )
                        {
                            SetData(kv.Key, kv.Value);
                        }
                        // Replaced last, so any refusal above keeps the previous access.
                        _Access = appAccessRefreshed;
                    }

                    // Saves only when the stored replicator differs from this daemon's.
                    if( _Access.GetAppAccessNoRepReplicateurUse().ToString() != ctx.Daemon.Env.NoReplicateur )
                    {
                        _Access.SetAppAccessNoRepReplicateurUse( Convert.ToInt64(ctx.Daemon.Env.NoReplicateur ) );
                        await Task.Run( () => _Access.Sauvegarde(ctx, false) );
                    }
                }

                if( ! _Access.GetAppAccessTestMode() && _Service.IsIsolated)
                {
                    // isolé : seul les administrateurs et les applications de test peuvent accéder au service.
                    return (HttpStatusCode.ServiceUnavailable, new RestApiError("Le service est en maintenance (mode isolé)" ));
                }
                // Taken together with the previous check, a test-mode access is served only while
                // the service is isolated, and a normal access only while it is not.
                if( _Access.GetAppAccessTestMode() && ! _Service.IsIsolated )
                {
                    return (HttpStatusCode.ServiceUnavailable, new RestApiError("Le service de test est actuellement fermé"));
                }
            }

            // Headers are set only on the OK path.
            response.SetHeader( "X-Polaris-Session-IdHash", IdHash );
            if( NotificationsCount > 0 )
            {
                response.SetHeader("X-Polaris-Pending-Notifications", NotificationsCount.ToString());
            }

            return (HttpStatusCode.OK, null);
        }
    }
}
