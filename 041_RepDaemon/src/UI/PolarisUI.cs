/*
 * Publishes the Polaris web UI under "/polaris" on the embedded HTTP server. Static assets are
 * unpacked from an embedded zip, and a bare "/polaris" redirects to "/polaris/". The "/polaris/"
 * entry point sends non-SSL, non-local requests to SSL first. It then tries a "login-token" query
 * parameter when the request has no real session, and finally serves the embedded index.html.
 */
using EmbeddedHttpServer;
using EmbeddedHttpServer.Core;
using EmbeddedHttpServer.Utils;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Zip;
using RepDaemon.WebService2;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace RepDaemon.UI
{
    public class PolarisUI
    {

        public PolarisUI(HttpServer server)
        {
            const string ZoneWebAccess = "/polaris";
            Stream ArchiveFile = Assembly.GetCallingAssembly().GetManifestResourceStream("RepDaemon.PolarisUI.Assets.PolarisUI.zip");
            server.AddResourcesFromZip(ZoneWebAccess, new ZipInputStream(ArchiveFile));
            server.AddResource(new HttpResourceRedirection(ZoneWebAccess, ZoneWebAccess + "/", true));//on redirige si jamais le / n'a pas été mis sur http://localhost/ZoneWebAccess
            server.AddResource(new HttpResourceFromCallback(ZoneWebAccess + "/", response =>
                 {
                     // Only Local and NamedLocal links may use plain HTTP; every other link type
                     // gets an SSL redirect and nothing else.
                     if (!response.Request.IsSSL && response.Request.LinkType != LinkType.Local && response.Request.LinkType != LinkType.NamedLocal)
                     {
                         //on requiert systématiquement l'utilisation du SSL
                         response.ConfigureResponseRedirectToSSL(true);
                         return;
                     }
                     //Authentification ?
                     WebServiceSession returnedSession = response.Request.Session as WebServiceSession;
                     // A session whose UnifiedID is "-" counts as unauthenticated, just like a
                     // missing session.
                     if (returnedSession == null || returnedSession.UnifiedID == "-")
                     {
                         if (response.Request.QueryData["login-token"] != null)
                         {
                             // The authorization call is awaited synchronously through Result; on
                             // success the session is read again from the request.
                             if ((response.Request.HttpServer as WebService).RequestAuthorizationAsync(response, "!id-only!", response.Request.QueryData["login-token"]).Result)
                             {
                                 returnedSession = response.Request.Session as WebServiceSession;
                             }
                         }
                     }
                     // The page is sent whether or not a session was obtained above.
                     response.ConfigureResponseStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("RepDaemon.PolarisUI.Assets.index.html"), "text/html; charset=utf-8");
                 }));
        }
    }
}
