/*
 * Serves the administration home page at "/idialog" and sends requests for "/" to "/system".
 * IDialog first builds the page title from the daemon configuration. It then applies an access
 * gate: an SSL redirect, then login, token or logout handling. Only a request that passes the gate
 * gets the embedded HTML skeleton, with its placeholders filled from the product information and
 * the current session or profile.
 */
namespace RepDaemon.WebService2.ID
{
    using Npgsql;
    using System;
    using EmbeddedHttpServer.Core;
    using System.Reflection;
    using System.IO;
    using EmbeddedHttpServer;
    using System.IO.Compression;
    using System.Text;
    using System.Linq;
    using System.Security.Cryptography;
    using LoadResources;
    using RepGestionBase;
    using TemplateObjet.API;

    /// <summary>
    /// Interface d'administration web : accueil
    /// </summary>
    static class InterfaceDialog
    {
        /// <summary>
        /// Attache l'interface d'administration web au serveur web
        /// </summary>
        /// <param name="server">Le serveur web qui doit recevoir l'interface</param>
        public static void Attach(HttpServer server)
        {
            // Static files under "/idialog/res/" are served from the embedded resources under
            // "RepDaemon.WebService2.ID.res", the same set that InterfaceJournaux exposes under
            // "/ijournaux/res/".
            server.AddResourcesFromManifest("/idialog/res/", "RepDaemon.WebService2.ID.res");



            server.AddResource(new HttpResourceFromCallback("/idialog", IDialog));

            // A request that ends at "/" after a login or logout (see the redirection below) lands
            // on "/system" through this rule.
            server.AddResource(new HttpResourceRedirection("/", "/system", false));

        }



        /// <summary>
        /// Génère une réponse http pour les demandes de l'interface d'administration web
        /// </summary>
        /// <param name="response">L'interface http de la demande</param>
        private static void IDialog(HttpResponse response)
        {
            // Page title that goes into {SERVICE_NAME} at the end; a maintenance profile may
            // append a suffix to it first.
            string Camp;

            // The title and the token authorization both go through the WebService that hosts this
            // resource. Example title: alias " Prod " on host srv, port 8080 gives "Prod
            // (srv:8080)"; with no remote configuration or a blank alias it gives "srv:8080".
            var WebService = response.Request.HttpServer as WebService;

            //formattage du titre de la page
            if (WebService.ParentDaemon.Config.RemoteConfiguration != null && WebService.ParentDaemon.Config.RemoteConfiguration.RepAlias.Trim() != "")
                Camp = $"{WebService.ParentDaemon.Config.RemoteConfiguration.RepAlias.Trim()} ({WebService.ParentDaemon.Config.HostName}:{WebService.ParentDaemon.Config.StdListenPort})";
            else
                Camp = $"{WebService.ParentDaemon.Config.HostName}:{WebService.ParentDaemon.Config.StdListenPort}";


            //Verification des droits d'accès
            var session = response.Request.Session as WebServiceSession;

            // Development and local links skip both the SSL redirect and the login requirement
            // below.
            bool pageAutorise = (response.Request.LinkType == LinkType.LINK_DEVELOPPEMENT || response.Request.LinkType == LinkType.LINK_LOCAL);
            
            //si pas en ssl rediriger
            if (!response.Request.IsSSL && !pageAutorise)
            {
                response.ConfigureResponseRedirectToSSL(false);
                return;
            }


            //sinon page de login + redirect
            if (session == null || session.UnifiedID == "-")
            {
                // Checked before the token, so a "login" query without a valid session always gets
                // the authentication challenge.
                if (response.Request.QueryData["login"] != null)
                {
                    //verification que l'utilisateur s'est loggué sur cette page
                    response.ConfigureResponseAuth("Une connexion est requise pour accéder à cette fonction.");
                    return; //on sort 
                }

                //token d'authentification
                if (response.Request.QueryData["login-token"] != null)
                {
                    // Blocks on the async call; on success the session is read again from the
                    // request so the rest of the method uses the one set by the authorization.
                    if (WebService.RequestAuthorizationAsync(response, "!id-only!", response.Request.QueryData["login-token"]).Result)
                    {
                        session = response.Request.Session as WebServiceSession;
                    }
                }
                // Only a null session is rejected here; a session whose UnifiedID is "-" passes
                // and is rendered as anonymous.
                if (session == null && !pageAutorise)
                {
                    //verification que l'utilisateur s'est loggué sur cette page
                    response.ConfigureResponseAuth("Une connexion est requise pour accéder à cette fonction.");
                    return; //on sort 
                }

            }
            else if (response.Request.QueryData["logout"] != null)
            {
                (response.Request.HttpServer as WebService).Logout(response.Request.Session);
                // Reached only with a real session, which is logged out and then challenged again.
                response.ConfigureResponseAuth("Une connexion est requise pour accéder à cette fonction.");
                return;
            }



            // With a valid session a "login" query, or a "logout" query from an anonymous "-"
            // session, ends in a redirect to "/" instead of the page.
            if (response.Request.QueryData["login"] != null || response.Request.QueryData["logout"] != null)
            {
                response.ConfigureResponseRedirection("/", false);
                return;
            }




            #region page d'accueil

            StringBuilder str = new StringBuilder();
            using (Stream streamData = Assembly.GetExecutingAssembly().GetManifestResourceStream("RepDaemon.WebService2.ID.skeleton-fr.html"))
            using (StreamReader data = new StreamReader(streamData))
                str.Append(data.ReadToEnd());




            // StringBuilder.Replace replaces every occurrence of a placeholder in the skeleton.
            str.Replace("{PRODUCT_NAME}", LoadPack.ProductName);
            str.Replace("{PRODUCT_VERSION}", LoadPack.ProductVersionToString());
            if (session == null || session.UnifiedID == "-")
            {
                // Anonymous values go in as the literal text null, an empty quoted string and
                // zeros.
                str.Replace("{CAN_LOGOUT}", "0");
                str.Replace("{CURRENT_USER}", "null");
                str.Replace("{CURRENT_USERNAME}", "''");
                str.Replace("{CURRENT_USERPURE}", "0");
                str.Replace("{MAINTENANCE_LEVEL}", "0");
            }
            else
            {
                // UnifiedID is wrapped in single quotes and escaped, like the connect name below.
                str.Replace("{CURRENT_USER}", "'" + TemplateObjet.API.FormatString.Escape(session.UnifiedID, true) + "'");
                WebServiceSessionProfil profil = (session as WebServiceSessionProfil);
                if (profil != null)
                {
                    str.Replace("{CAN_LOGOUT}", profil.PreventDisconnect ? "0" : "1");
                    // The connect name is word-capitalised, then escaped, then wrapped in single
                    // quotes.
                    str.Replace("{CURRENT_USERNAME}", "'" + TemplateObjet.API.FormatString.Escape(TemplateObjet.API.FormatString.UcWords(profil.ConnectName), true) + "'");
                    str.Replace("{CURRENT_USERPURE}", "n/a");

                    str.Replace("{MAINTENANCE_LEVEL}", profil.MaintenanceLevelAccess.ToString());

                    // Example: level 3 turns "Prod (srv:8080)" into "Prod (srv:8080)
                    // (maintenance)"; level 2 leaves it unchanged. This has to happen before
                    // {SERVICE_NAME} is replaced.
                    if (profil.MaintenanceLevelAccess > 2)
                        Camp += " (maintenance)";

                }
                else
                {
                    // A session that is not a profile can log out but gets the anonymous defaults
                    // for the other fields.
                    str.Replace("{CAN_LOGOUT}", "1");
                    str.Replace("{CURRENT_USERNAME}", "''");
                    str.Replace("{CURRENT_USERPURE}", "0");
                    str.Replace("{MAINTENANCE_LEVEL}", "0");
                }
            }
            str.Replace("{SERVICE_NAME}", Camp);
            response.ConfigureResponseString(str, "text/html; charset=utf-8");
            #endregion


        }
    }
}
