using System;

using EmbeddedHttpServer;
using EmbeddedHttpServer.Core;

using LoadResources;
using PlugIns;
using RepDaemon.WebService2;

namespace RepDaemon
{
    /// <summary>
    /// Provision d'un controleur web.
    /// </summary>
    public class PluginWebControler : PluginEntry
    {
        /// <summary>
        /// Le plugin n'est pas directement lançable; il sera utilisé par le service Web
        /// </summary>
        /// <returns></returns>
        public override bool IsDirectLaunchable()
        {
            return false;
        }

        public PluginWebControler(string ControlerTypeName, Type WebControlerType, IOLicence.CSTRights CSTRights) :
            base(ControlerTypeName, WebControlerType, new IOLicence.CSTRights[] { CSTRights })
        {
        }

        /// <summary>
        /// Attachement du service au serveur web embedded
        /// </summary>
        /// <param name="server"></param>
        public void Attach(HttpServer server)
        {
            // The route is "/" plus the lower-cased entry name, so an entry named "fichephoto"
            // answers on "/fichephoto" whatever case was used at registration.
            server.AddResource(new HttpResourceFromCallback("/" + Name.ToLower(), IResponse));
        }

        private void IResponse(HttpResponse response)
        {
            WebService2.WebService ws = response.Request.HttpServer as WebService2.WebService;

            WebServiceSession sess = response.Request.Session as WebServiceSession;
            // Requests with no session must be on SSL or an internal or local link, then may
            // authenticate with a login token in the query string.
            if (sess == null)
            {
                bool internalLink = response.Request.LinkType == LinkType.INTERNAL || response.Request.LinkType == LinkType.LOCAL;
                if (!response.Request.IsSSL && !internalLink)
                {
                    // Non-SSL requests from external links are redirected before any token is
                    // read, so a token is never accepted over a plain connection from outside.
                    response.ConfigureResponseRedirectToSSL();
                    return;
                }

                if (response.Request.QueryData["login-token"] != null)
                {
                    // On vérifie le jeton d'accès avant de faire une redirection sur la page demandée.
                    if (ws.RequestAuthorizationAsync(response, "!id-only!", response.Request.QueryData["login-token"]).Result)
                        sess = response.Request.Session as WebServiceSession;
                }

                // Internal and local links may continue with no session at all; external requests
                // without a valid token get an authentication response.
                if (sess == null && !internalLink)
                {
                    response.ConfigureResponseAuth("Une connexion est requise pour accéder à cette fonction.", null);
                    return;
                }
            }

            // The content type is set first because the final call passes it back in.
            response.ContentType = "text/html; charset=utf-8";

            // Creation du controlleur et pilotage d'appel
            ConnecteurWebFrom WebForm = Activator.CreateInstance(CallEntry) as ConnecteurWebFrom;
            WebForm.Init(response);

            // Creation du traitement
            using (TemplateObjet.ProgressTraitment tt = ws.ParentDaemon.CreateTraitment(StringAddons.ToLString("WebController"), null))
            {
                using (RepGestionBase.ContexteReplicateur ctx = ws.ParentDaemon.CreateContext(tt, null))
                {
                    response.ConfigureResponseString(WebForm.GetPage(ctx), response.ContentType);
                }
            }
        }

    }//Classe PluginWebControler


}
