/*
 * Represents an HTTP session tied to one row of the profil table, with the rights and the set of
 * API names that session may call. Two factories build it: a legacy one that grants a static list
 * built from the app store, and an async one that takes a token and an optional access point whose
 * own APIs and options are added. Both look the profile up by number and throw
 * FileNotFoundException when the text is not a number or no row matches. CollectEnvironmentAsync
 * then reloads rights and the access point from cache each time it is called, and can refuse or
 * destroy the session. Close hands the token back before the base close.
 */
using EmbeddedHttpServer.Core;
using EmbeddedHttpServer.Utils;
using IOLicence;
using LoadResources;
using logger;
using norroZo.Core;
using norroZo.Right;
using RepClient;
using RepCommon;
using RepGestionBase;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using TemplateObjet;
using WebServiceCore.RestApi;

namespace RepDaemon.WebService2
{
    /// <summary>
    /// Only the static factories can build an instance, since the constructor is private.
    /// </summary>
    public class WebServiceSessionProfil : WebServiceSession
    {
        //  Propriétés de la session

        private RepDaemon _Service;

        /// <summary>
        /// Holds column 0 of the profile row as text, not the caller's string, so "007" given to a
        /// factory is stored as "7".
        /// </summary>
        private string _NoProfil;
        public override string NoProfil => _NoProfil;

        public string Nom { get; private set; }
        public string NoDiaporama { get; private set; }
        public string Email { get; private set; }

        /// <summary>
        /// When non-null and a token is held, Close writes a maintenance-end audit entry with this
        /// id.
        /// </summary>
        public string MaintenanceSessionId { get; private set; }
        public int MaintenanceLevelAccess { get; private set; }

        public Token UsedToken { get; private set; }
        /// <summary>
        /// Null for legacy sessions and for async ones created without an access point, which makes
        /// CollectEnvironmentAsync skip every access-point check.
        /// </summary>
        public MetierAppAccess AppAccess { get; private set; }
        public bool PreventDisconnect { get; set; }

        /// <summary>
        /// Shared by all legacy sessions; each one copies it into its own set at creation, so a
        /// later refresh leaves existing sessions unchanged.
        /// </summary>
        private static string[] _GrantedApisForTA;

        //  Méthodes

        public static void RefreshGrantedApi()
        {
            //  Liste des API accordées à un poste d'accès pour une TA
            //  Ce sont toutes les apis legacyconnect + les apis générales

            AppStore store = MetierAppAccess.GetAppStoreDescription();

            // "Core" and "Files" are always granted; the set drops duplicates, so two products
            // that both list "Sales" add it once.
            HashSet<string> allApis = new HashSet<string>() { "Core", "Files" };

            foreach (AppInfo info in store.Products)
            {
                if (info.LegacyConnect)
                {
                    foreach (string apiName in info.Api)
                        allApis.Add(apiName);
                }
            }

            // The whole array is swapped in one assignment, so a legacy session being created sees
            // either the old list or the new one, never a mix.
            _GrantedApisForTA = allApis.ToArray();
        }

        /// <summary>
        /// Starts from an empty array, then the first refresh fills it from the app store.
        /// </summary>
        static WebServiceSessionProfil()
        {
            _GrantedApisForTA = new string[0];
            RefreshGrantedApi();
        }

        private WebServiceSessionProfil(string connectName)
            : base(connectName, null, null)
        {
        }

        /// <summary>
        /// [Obsolète] Crée une session client/profil en la faisant lier à un profil utilisateur (Polaris Desktop)
        /// </summary>
        public static WebServiceSessionProfil CreateLegacy(ContexteReplicateur ctx, string connectName, string no_profil, string maintenanceId = null, int maintenanceLevelAccess = 1)
        {
            var session = new WebServiceSessionProfil(connectName);

            bool found = false;

            // A non-numeric value is reported like a missing profile, and only the parsed number
            // is put into the SQL text.
            if (!long.TryParse(no_profil, out long noProfil))
            {
                throw new System.IO.FileNotFoundException();
            }

            // The callback runs once per returned row; if several rows came back, the last one's
            // values would remain.
            ctx.SqlForEach(string.Format("SELECT no_profil::varchar, utilisateur, email, no_sequencephoto::varchar FROM profil WHERE no_profil = {0}", noProfil), r =>
            {
                found = true;
                session._NoProfil = r.GetString(0);
                // The legacy path names the session after connectName, while the async path uses
                // the utilisateur column.
                session.Rename(string.Format("#{0} : {1}", session.LocalSessionNumber, connectName));
                session.Email = r.GetString(2);
                session.NoDiaporama = r.GetString(3);
            });

            if (!found)
            {
                throw new System.IO.FileNotFoundException();
            }

            session.MaintenanceSessionId = maintenanceId;
            session.MaintenanceLevelAccess = maintenanceLevelAccess;
            session._Service = ctx.Daemon as RepDaemon;

            //  Pas de réplication, pas de mise à jour des droits (nécessaire pour l'instant pour le caissier)
            session._Rights = (session._NoProfil == "16384") ? new Rights(true) : MetierParametreRight.GetCacheRights(ctx, session._NoProfil);

            // Copied so later changes to this session's set do not touch the shared static array.
            session._GrantedApi = new HashSet<string>(_GrantedApisForTA);

            return session;
        }

        /// <summary>
        /// Crée une session client/profil en la faisant lier à un profil utilisateur (Polaris One)
        /// </summary>
        public static async Task<WebServiceSessionProfil> CreateAsync(ContexteReplicateur ctx, string connectName, string no_profil, Token usedToken, MetierAppAccess usedAppAccess = null, string maintenanceId = null, int maintenanceLevelAccess = 1)
        {
            var session = new WebServiceSessionProfil(connectName);

            bool found = false;

            if (!long.TryParse(no_profil, out long noProfil))
            {
                throw new System.IO.FileNotFoundException();
            }

            await ctx.SqlForEachAsync(string.Format("SELECT no_profil::varchar, utilisateur, email, no_sequencephoto::varchar FROM profil WHERE no_profil = {0}", noProfil), r =>
            {
                found = true;
                session._NoProfil = r.GetString(0);
                session.Rename(string.Format("#{0} : {1}", session.LocalSessionNumber, r.GetString(1)));
                session.Email = r.GetString(2);
                session.NoDiaporama = r.GetString(3);
            }).ConfigureAwait(false);

            if (!found)
            {
                throw new System.IO.FileNotFoundException();
            }

            session.UsedToken = usedToken;
            session.MaintenanceSessionId = maintenanceId;
            session.MaintenanceLevelAccess = maintenanceLevelAccess;
            session._Service = ctx.Daemon as RepDaemon;

            //  Pas de réplication, pas de mise à jour des droits (nécessaire pour l'instant pour le caissier)
            session._Rights = (session._NoProfil == "16384") ? new Rights(true) : await MetierParametreRight.GetCacheRights(ctx.CacheStore).FetchAsync(ctx, session._NoProfil).ConfigureAwait(false);

            // Unlike the legacy path, "CommonApi" is part of the base set here.
            HashSet<string> grantedApis = new HashSet<string>(new string[] { "Core", "CommonApi", "Files" });

            // Without an access point the session keeps only the three base APIs and gets no
            // client options.
            if (usedAppAccess != null)
            {
                session.AppAccess = usedAppAccess;

                foreach (string api in session.AppAccess.GrantedApi)
                    grantedApis.Add(api);

                //  Options pour le client
                foreach (System.Collections.Generic.KeyValuePair<string, IAppConfig> appAccessOption in usedAppAccess.GetAppAccessOptions())
                    session.SetData(appAccessOption.Key, appAccessOption.Value);
            }

            session._GrantedApi = grantedApis;

            return session;
        }

        /// <summary>
        /// Environnement de chargement indiquant la réponse du serveur si besoin
        /// </summary>
        public override async Task<(HttpStatusCode code, RestApiError err)> CollectEnvironmentAsync(ProgressTraitment pgLoad, HttpResponse response)
        {
            // Returns 503 with no error body, before any session header is written.
            if (!_Service.IsReady)
                return (HttpStatusCode.ServiceUnavailable, null);

            // When the SQL pool is not connected, rights and access point are not refreshed and
            // the call still ends with 200 and the headers.
            if (_Service.SqlPool.Connected)
            {
                //  Certaines propriétés sont ajustées en fonction de balises dans la base, ou de rafraîchissement des droits

                using (var ctx = await _Service.CreateContextAsync(pgLoad).ConfigureAwait(false))
                {
                    //  Droits utilisateur exceptionnels
                    var rights = await MetierParametreRight.GetCacheRights(ctx.CacheStore).FetchAsync(ctx, _NoProfil).ConfigureAwait(false);
                    // Rights are replaced on every call, so changes in the base reach a live
                    // session on its next request.
                    _Rights = rights;

                    //  Se maintient à jour sur le poste d'accès
                    if (AppAccess != null)
                    {
                        MetierAppAccess newAppAccess = await MetierAppAccess.GetCacheApp(ctx.CacheStore).FetchAsync(ctx, AppAccess.GetAppAccessNo()).ConfigureAwait(false);

                        if (AppAccess != newAppAccess)
                        {
                            // A deleted or quarantined access point ends the session outright,
                            // then answers 401.
                            if (newAppAccess == null || newAppAccess.GetAppAccessQuarantaine())
                            {
                                response.Request.HttpServer.SessionsManager.DestroySession(this);
                                return (HttpStatusCode.Unauthorized, new RestApiError("Accès invalidé"));
                            }

                            // Suspension answers 401 but keeps the session and the old AppAccess,
                            // so the next call checks again.
                            if (newAppAccess.GetAppAccessSuspended())
                            {
                                return (HttpStatusCode.Unauthorized, new RestApiError("Accès temporairement suspendu"));
                            }

                            // Rebuilt from the base APIs added at creation ("Core",
                            // "CommonApi", "Files") plus those the new access point grants.
                            HashSet<string> newGrantedApis = new HashSet<string>(new string[] { "Core", "CommonApi", "Files" });
                            foreach (string api in newAppAccess.GrantedApi)
                                newGrantedApis.Add(api);
                            // Replaced rather than merged, so APIs the access point no longer
                            // grants are removed.
                            _GrantedApi = newGrantedApis;

                            //  Options pour le client
                            foreach (System.Collections.Generic.KeyValuePair<string, IAppConfig> appAccessOption in newAppAccess.GetAppAccessOptions())
                                SetData(appAccessOption.Key, appAccessOption.Value);

                            // Assigned last, so the checks above that return early leave the
                            // previous access point in place.
                            AppAccess = newAppAccess;
                        }

                        // Compared as text; on a mismatch the replicator number is stored and the
                        // access point saved on a pool thread, which is awaited. Convert.ToInt64
                        // throws if NoReplicateur is not numeric.
                        if (AppAccess.GetAppAccessNoRepReplicateurUse().ToString() != ctx.Daemon.Env.NoReplicateur)
                        {
                            AppAccess.SetAppAccessNoRepReplicateurUse(Convert.ToInt64(ctx.Daemon.Env.NoReplicateur));
                            await Task.Run(() =>
                            {
                                AppAccess.Sauvegarde(ctx, false);
                            });
                        }

                        // Test-mode access points are served only when the service is isolated,
                        // and normal ones only when it is not: test and isolated passes, test and
                        // not isolated gets "closed", normal and isolated gets "maintenance".
                        if (!AppAccess.GetAppAccessTestMode() && _Service.IsIsolated)
                        {
                            return (HttpStatusCode.ServiceUnavailable, new RestApiError("Le service est en maintenance (mode isolé)"));
                        }

                        if (AppAccess.GetAppAccessTestMode() && !_Service.IsIsolated)
                        {
                            return (HttpStatusCode.ServiceUnavailable, new RestApiError("Le service de test est actuellement fermé"));
                        }
                    }
                }
            }

            // Written only on the success path, after all refusals above.
            response.SetHeader("X-Polaris-Session-IdHash", IdHash);

            // Sent only when there is at least one pending notification.
            if (NotificationsCount > 0)
                response.SetHeader("X-Polaris-Pending-Notifications", NotificationsCount.ToString());

            return (HttpStatusCode.OK, null);
        }


        /// <summary>
        /// The base information is set first, then the profile number is added.
        /// </summary>
        public override void SetLogInformation(ULog logs)
        {
            base.SetLogInformation(logs);

            logs.SetInformation(_NoProfil);
        }

        public override bool CheckLogOwner(ULog logs)
        {
            return logs.IsForUser(_NoProfil);
        }

        /// <summary>
        /// For profile 42 this gives "user:42".
        /// </summary>
        public override string GetUnifiedID()
        {
            return $"user:{_NoProfil}";
        }

        public override void Close()
        {
            if (UsedToken != null)
            {
                Token token = UsedToken;
                // Passed by ref because GiveTokenBack may change the variable; the result is
                // stored back into UsedToken.
                _Service.GiveTokenBack(_Service.CreateTraitment(LString.From("Libération d'un jeton")), ref token);
                UsedToken = token;
                // The audit entry depends on both a held token and a maintenance id.
                if (MaintenanceSessionId != null)
                {
                    ULog.AppLog.NF525.Audit240_OperationMaintenance($"Fin de la session n°{MaintenanceSessionId} de télémaintenance");
                }
            }

            // Runs whether or not a token was held.
            base.Close();
        }
    }
}
