/*
 * Publishes the terminal web interface under /terminal on the embedded HTTP server. Styles,
 * scripts, the favicon and the index page are served from manifest resources, and a bare /terminal
 * redirects to /terminal/. That path serves the same index page through a callback that first
 * checks transport and login. All setup happens in the constructor.
 */
using System.Reflection;


namespace RepDaemon.WebService2.ID2
{
    internal class InterfaceDialog2
    {
        public InterfaceDialog2(EmbeddedHttpServer.HttpServer server)
        {
            var rootPath = "/terminal";

            server.AddResourcesFromManifest($"{rootPath}/css", "RepDaemon.WebService2.ID2.Assets.css");
            server.AddResourcesFromManifest($"{rootPath}/js", "RepDaemon.WebService2.ID2.Assets.js");

            server.AddResource(new EmbeddedHttpServer.Core.HttpResourceFromManifest($"{rootPath}/favicon.ico", "RepDaemon.WebService2.ID2.Assets.favicon.ico"));
            server.AddResource(new EmbeddedHttpServer.Core.HttpResourceFromManifest($"{rootPath}/index.html", "RepDaemon.WebService2.ID2.Assets.index.html"));

            server.AddResource(new EmbeddedHttpServer.Core.HttpResourceRedirection(rootPath, rootPath + "/"));

            server.AddResource(new EmbeddedHttpServer.Core.HttpResourceFromCallback($"{rootPath}/", (EmbeddedHttpServer.Core.HttpResponse response) =>
            {
                // Plain HTTP from outside the local or private network is sent to SSL first; local
                // and private links may stay unencrypted.
                if (!response.Request.IsSSL && response.Request.LinkType != EmbeddedHttpServer.LinkType.NetLocal && response.Request.LinkType != EmbeddedHttpServer.LinkType.NetPrivate)
                {
                    response.ConfigureResponseRedirectToSSL();
                    return;
                }

                bool isTrusted = (response.Request.LinkType == EmbeddedHttpServer.LinkType.NetLocal || response.Request.LinkType == EmbeddedHttpServer.LinkType.NetPrivate);

                var session = response.Request.Session as WebServiceSession;
                // With no session, or the "-" identity, a login-token query value is tried by
                // blocking on the async authorization; after success the session is read again.
                if (session == null || session.UnifiedID == "-")
                    if (response.Request.QueryData["login-token"] != null && (response.Request.HttpServer as WebService).RequestAuthorizationAsync(response, "!id-only!", response.Request.QueryData["login-token"]).Result)
                        session = response.Request.Session as WebServiceSession;

                // Local and private clients get the page even without a session, while others are
                // asked to log in.
                if (session == null && isTrusted == false)
                {
                    response.ConfigureResponseAuth("Une connexion est requise pour accéder à cette fonction.");
                    return;
                }
                response.ConfigureResponseStream(Assembly.GetExecutingAssembly().GetManifestResourceStream($"RepDaemon.WebService2.ID2.Assets.index.html"), "text/html; charset=utf8");
            }));
        }

    }
}
