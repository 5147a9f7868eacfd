/*
 * Serves the debug journal page at "/ijournaux". IResponse builds the same title as the home page,
 * but runs the SSL and token checks only when the request has no session at all. It then fills an
 * embedded journal skeleton from the journalid, processid, dateid and nurid query values,
 * HTML-encoding or normalising each one.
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
    using System.Net;
    using System.Security.Cryptography;
    using LoadResources;
    using RepGestionBase;

    /// <summary>
    /// Interface d'administration web : journal de debug
    /// </summary>
    static class InterfaceJournaux
    {


        /// <summary>
        /// Attache l'interface d'administration web au serveur web
        /// </summary>
        /// <param name="server">Le serveur web qui doit recevoir l'interface</param>
        public static void Attach(HttpServer server)
        {
            // Same embedded resource set as the home page, under this page's own prefix.
            server.AddResourcesFromManifest("/ijournaux/res/", "RepDaemon.WebService2.ID.res");



            server.AddResource(new HttpResourceFromCallback("/ijournaux", IResponse));
        }



        /// <summary>
        /// Génère une réponse http pour les demandes de l'interface d'administration web
        /// </summary>
        /// <param name="response">L'interface http de la demande</param>
        private static void IResponse(HttpResponse response)
        {
            // Built like the home page title, but never gets a maintenance suffix.
            string Camp;

            var WebService = response.Request.HttpServer as WebService;


            //formattage du titre de la page
            if (WebService.ParentDaemon.Config.RemoteConfiguration != null && WebService.ParentDaemon.Config.RemoteConfiguration.RepAlias.Trim() != "")
                Camp = $"{WebService.ParentDaemon.Config.RemoteConfiguration.RepAlias.Trim()} ({WebService.ParentDaemon.Config.HostName}:{WebService.ParentDaemon.Config.StdListenPort})";
            else
                Camp = $"{WebService.ParentDaemon.Config.HostName}:{WebService.ParentDaemon.Config.StdListenPort}";


            //Verification des droits d'accès
            string ContextId = "";
            string OperationID = "";
            string DateId = "";
            string NurId = "";

            //sinon page de login + redirect
            var session = response.Request.Session as WebServiceSession;
            // An existing session of any kind skips the SSL and login checks entirely; "login" and
            // "logout" queries are not handled on this page.
            if (session == null)
            {
                //evite d'avoir à faire un token
                bool pageAutorise = (response.Request.LinkType == LinkType.LINK_DEVELOPPEMENT || response.Request.LinkType == LinkType.LINK_LOCAL);
                //si pas en ssl rediriger
                if (!response.Request.IsSSL && !pageAutorise)
                {
                    response.ConfigureResponseRedirectToSSL(false);
                    return;
                }

                //token d'authentification : no annonyme
                if (response.Request.QueryData["login-token"] != null)
                {
                    // Blocks on the async token check and, on success, reads the session set by it
                    // from the request.
                    if (WebService.RequestAuthorizationAsync(response, "!id-only!", response.Request.QueryData["login-token"]).Result)
                    {
                        session = response.Request.Session as WebServiceSession;
                    }
                }
                // Without a token, development and local links still get the page with no session.
                if (session == null && !pageAutorise)
                {
                    //verification que l'utilisateur s'est loggué sur cette page
                    response.ConfigureResponseAuth("Une connexion est requise pour accéder à cette fonction.");
                    return; //on sort 
                }
            }

            // Each missing query value becomes "", so the comparisons below only have to test for
            // the empty string.
            ContextId = response.Request.QueryData["journalid"];
            if (ContextId == null)
                ContextId = "";
            OperationID = response.Request.QueryData["processid"];
            if (OperationID == null)
                OperationID = "";
            DateId = response.Request.QueryData["dateid"];
            if (DateId == null)
                DateId = "";
            NurId = response.Request.QueryData["nurid"];
            if (NurId == null)
                NurId = "";

            StringBuilder str = new StringBuilder();
            using (Stream streamData = Assembly.GetExecutingAssembly().GetManifestResourceStream("RepDaemon.WebService2.ID.skeleton-Journal-fr.html"))
            using (StreamReader data = new StreamReader(streamData))
                str.Append(data.ReadToEnd());

            str.Replace("{SERVICE_NAME}", Camp);
            str.Replace("{PRODUCT_NAME}", LoadPack.ProductName);
            str.Replace("{PRODUCT_VERSION}", LoadPack.ProductVersionToString());
            // processid takes precedence: when both values are given, the page is keyed as
            // operationID and journalid is ignored.
            if (OperationID != "")
            {
                str.Replace("{TYPECTX}", "operationID");
                str.Replace("{CTXID}", WebUtility.HtmlEncode(OperationID));
            }
            else
            {
                str.Replace("{TYPECTX}", "contextID");
                str.Replace("{CTXID}", WebUtility.HtmlEncode(ContextId));
            }

            // An absent date leaves the placeholder empty instead of showing the placeholder text.
            if (DateId != "")
                str.Replace("{DATEID}", WebUtility.HtmlEncode(DateId));
            else
                str.Replace("{DATEID}", "");

            long nurValue;
            // Only a value that parses as a long, after trimming, is written back, in invariant
            // format; example " 42 " gives 42, while "abc" or an absent value gives -1.
            if (NurId != "" && long.TryParse(NurId.Trim(), out nurValue))
                str.Replace("{NURID}", nurValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
            else
                str.Replace("{NURID}", "-1");
            response.ConfigureResponseString(str, "text/html; charset=utf-8");
        }
    }
}
